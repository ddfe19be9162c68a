/*
 * Lets the player finish the open-kitchen step by tapping the fridge. It first waits for the
 * "StagePanel/NextButton" toggle, then handles each entity with a FinishOpenKitchenComponent and
 * an InteractableComponent. Such an entity stays non-interactable except while ProgressionStream
 * reports Step2 with the camera idle on the fridge. In that state a click on any of its touch
 * areas publishes OpenKitchenFinished and turns the next button on.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;

/// <summary>
/// A marker event with no data, published through EventSystem when the kitchen step is finished.
/// </summary>
public class OpenKitchenFinished
{
}

public class FinishOpenKitchenSystem : SystemBehaviour
{
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    private StreamSystem StreamSystem;
    private IGroup FinishOpenKitchenEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        FinishOpenKitchenEntities = CreateGroup(typeof(FinishOpenKitchenComponent), typeof(InteractableComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        var nextButtonStream = StageToggleEntities.GetStageToggleAsync("StagePanel/NextButton", true);
        nextButtonStream.Subscribe(nextButton =>
        {
            FinishOpenKitchenEntities.OnAdd().Subscribe(entity =>
            {
                var finishOpenKitchen = entity.GetComponent<FinishOpenKitchenComponent>();
                var interactable = entity.GetComponent<InteractableComponent>();
                // Entities start blocked until a matching progression event arrives.
                interactable.IsInteractable.Value = false;
                // Each progression event checks the condition again, so moving the camera or
                // changing the step blocks the entity once more.
                StreamSystem.ProgressionStream.Subscribe(evt =>
                {
                    if (evt.State.Step == Step.Step2 &&
                        evt.CameraState == CameraState.Idle &&
                        evt.CameraTargetTag == CameraTargetTag.Fridge)
                    {
                        interactable.IsInteractable.Value = true;
                        foreach (var touchArea in interactable.TouchAreas)
                        {
                            touchArea
                                .OnPointerClickAsObservable()
                                .TakeWhile(_ => interactable.IsInteractable.Value)
                                .Subscribe(_ =>
                                {
                                    EventSystem.Publish(new OpenKitchenFinished());
                                    // Turning the toggle on here acts like the user pressing Next.
                                    nextButton.IsOn = true;
                                })
                                .AddTo(Disposer)
                                .AddTo(finishOpenKitchen.Disposer)
                                .AddTo(nextButton.Disposer);
                        }
                    }
                    else
                    {
                        interactable.IsInteractable.Value = false;
                    }
                }).AddTo(Disposer).AddTo(finishOpenKitchen.Disposer).AddTo(nextButton.Disposer);
            })
            .AddTo(Disposer)
            .AddTo(nextButton.Disposer);

        })
        .AddTo(Disposer);
    }
}
