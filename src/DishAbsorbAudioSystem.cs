/*
 * Plays inventory sounds when items land on dishes, and when pieces are added to or removed from
 * outside-food entities. It plays them only while the camera is on the recipe station and no
 * switch to that station is still settling. Two subscriptions to the progression stream keep
 * shared local state (station, recipe, step and stage, transition timer), and the per-entity
 * filters read that state later. Each entity subscription lives until the system or the entity's
 * component disposes it, whichever comes first.
 */
using System;
using AlphaECS;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;
using Zenject;

public class DishAbsorbAudioSystem : SystemBehaviour
{
    [Inject] StreamSystem StreamSystem;
    IGroup Dishes;
    IGroup OutsideFood;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        Dishes = CreateGroup(typeof(AbsorbComponent));
        this.OutsideFood = CreateGroup(typeof(OutsideFoodComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        var currentStation = CameraTargetTag.None;
        var currentRecipe = RecipeType.None;
		var stepStage = default(StepStage);

        // Should stop dish absorb sound in other station
        this.StreamSystem.ProgressionStream
            .Subscribe(e =>
        {
            currentStation = e.CameraTargetTag;
            currentRecipe = e.RecipeName;
			stepStage.Step = e.State.Step;
			stepStage.Stage = e.State.Stage;
        }).AddTo(Disposer);

        // Holds a nonzero value while a switch to the recipe station is settling. The filters
        // below compare it to zero, so sounds stay muted for one second after each such switch.
        var transitionTimer = 0f;
        this.StreamSystem.ProgressionStream
            .Subscribe(s =>
        {
            currentStation = s.CameraTargetTag;
            if (currentStation == CameraTargetTag.Recipe) {
                transitionTimer = 1f;
                Observable.Timer(TimeSpan.FromSeconds(transitionTimer))
                 .Subscribe(_ =>
                    {
                        transitionTimer = 0f;
                    })
                 .AddTo(Disposer);
            }
        }).AddTo(Disposer);

        // Only bowls, plates, sandwich plates and pizza stones play the apply sound; other absorb
        // types get no subscription.
        Dishes.OnAdd()
        .Where(a =>
            a.GetComponent<AbsorbComponent>().Type == AbsorbType.Bowl
            || a.GetComponent<AbsorbComponent>().Type == AbsorbType.Plate
            || a.GetComponent<AbsorbComponent>().Type == AbsorbType.SandwichPlate
            || a.GetComponent<AbsorbComponent>().Type == AbsorbType.PizzaStone)
        .Subscribe(d =>
        {
            var component = d.GetComponent<AbsorbComponent>();
            // Because && binds tighter than ||, this passes in two cases: on the recipe station
            // with no transition pending and a non-pizza recipe, or for pizza at any station and
            // any step except Step3 Stage4.
            component.Items.ObserveAdd()
                .Where(f => currentStation == CameraTargetTag.Recipe && Mathf.Approximately(transitionTimer, 0f) && currentRecipe != RecipeType.Pizza || currentRecipe == RecipeType.Pizza && !(stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage4))
                .ThrottleFirstFrame(1)
                .Subscribe(c => {
                    // ThrottleFirstFrame(1) lets the first added item through and drops the rest
                    // for the next frame, so items added together play a single sound.
                    EventSystem.Publish(new AudioEvent { EventName = "preparationBoard/apply/Inventory", Options = new AudioOptions { PlayType = PlayType.Play } });
				})
                .AddTo(Disposer)
                .AddTo(component.Disposer);
        })
        .AddTo(Disposer);

        this.OutsideFood.OnAdd().Subscribe(ofc =>
        {
            var component = ofc.GetComponent<OutsideFoodComponent>();
            // Unlike the dish filter, this one checks only the station and a settled transition,
            // not the recipe or the step.
            component.Pieces.ObserveAdd()
                      .Where(f => currentStation == CameraTargetTag.Recipe && Mathf.Approximately(transitionTimer, 0f))
                      .Subscribe(_ => {
                          EventSystem.Publish(new AudioEvent { EventName = "preparationBoard/pick/Inventory", Options = new AudioOptions { PlayType = PlayType.Play } });
                      })
                      .AddTo(Disposer)
                      .AddTo(component.Disposer);
            // Removing a piece plays the cutting-board drop-out sound under the same conditions as
            // adding one.
            component.Pieces.ObserveRemove()
                      .Where(f => currentStation == CameraTargetTag.Recipe && Mathf.Approximately(transitionTimer, 0f))
                      .Subscribe(_ => {
                          EventSystem.Publish(new AudioEvent { EventName = "cuttingBoard/ingredients/dropOut", Options = new AudioOptions { PlayType = PlayType.Play } });
                      })
                      .AddTo(Disposer)
                      .AddTo(component.Disposer);

                  }).AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
