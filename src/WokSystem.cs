/*
 * Keeps a wok prop in step with the wok recipe's progression. It creates the wok and its curry
 * child on demand, moves the wok's state through Step3's stages and Step4, and destroys the wok's
 * view objects when another recipe starts. Both subscriptions read the group of wok entities. The
 * progression handler also remembers the previous step and stage, so it can tell a repeated event
 * from a new one. At Step3 Stage4 it hands the plate's absorbed items off through events.
 */
using System.Linq;
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using AlphaECS.Unity;
using AlphaECS;
using Zenject;

public class WokSystem : SystemBehaviour
{
    [Inject] public StageToggleEntities StageToggleEntities { get; set; }
    public GameObject WokPrefab;
    public GameObject WokCurryPrefab;
    [Inject] StreamSystem StreamSystem { get; set; }
    IGroup WokEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        WokEntities = CreateGroup(typeof (WokComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        this.StreamSystem.RecipeStartedAndFaded.Where(entity => entity != null)
        .Subscribe(entity =>
        {
            var component = entity.GetComponent<RecipeTagComponent>();
            if (component.RecipeName != RecipeType.Wok) {
                // Starting any non-wok recipe destroys the first view transform's object of each
                // wok entity, so no wok stays in the scene.
                foreach (var viewComponent in WokEntities.Entities.Select(e=>e.GetComponent<ViewComponent>())) {
                    if (viewComponent != null && viewComponent.Transforms[0] != null) {
                        UnityEngine.Object.Destroy(viewComponent.Transforms[0].gameObject);
                    }
                }
            }
        }).AddTo(Disposer);

        var previousStepStage = new StepStage();
        this.StreamSystem.ProgressionStream
        .Where(e => e.RecipeName == RecipeType.Wok)
        .Subscribe(e =>             
         {
             // Only the first wok in the group is driven.
             var wokComponent = WokEntities.Entities.Select(w => w.GetComponent<WokComponent>()).FirstOrDefault();
            if (wokComponent == null) {
                // Only steps other than Step1 and Step4 create a missing wok, set up with its
                // curry and in the Raw state. For Step1 or Step4 with no wok, the handler records
                // the state and returns below.
                if (e.State.Step != Step.Step1 && e.State.Step != Step.Step4) {
                    wokComponent = PrefabFactory.Instantiate(this.WokPrefab, transform).GetComponent<WokComponent>();
                    wokComponent.Curry = PrefabFactory.Instantiate(this.WokCurryPrefab, wokComponent.transform).GetComponent<CurryComponent>();
                    wokComponent.State.Value = WokState.Raw;
                }
            }
            if (wokComponent == null) {
                previousStepStage = e.State;
                return;
            }

            if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage1) {
                wokComponent.State.Value = WokState.Raw;
            } else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage2 && !previousStepStage.Equals(e.State)) {
                // Set only when Stage2 is newly entered, so a repeated Step3 Stage2 event does not
                // reassign the state.
                wokComponent.State.Value = WokState.AddedIngredients;
            } else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage3) {
                wokComponent.State.Value = WokState.MoveToPlate;
            } else if (e.State.Step == Step.Step3 && e.State.Stage == Stage.Stage4) {
                wokComponent.State.Value = WokState.AddedRice;

                // If the plate's absorb container is present, it is checked and its outside and
                // held items are announced for removal. ToArray copies both collections at this
                // moment.
                var absorb = StageToggleEntities.GetStageToggle("Plate/Container/Absorb");
                if (absorb != null) {
                    var component = absorb.GetComponent<AbsorbComponent>();
                    EventSystem.Publish(new CheckInContainerEvent());
                    EventSystem.Publish(new WillRemoveEvent(component.OutsideItems.ToArray(), component.Items.ToArray()));
                }
            } else if(e.State.Step == Step.Step4)
            {
                wokComponent.State.Value = WokState.AddedCondiments;

                // The cache-removal event is published five seconds after condiments go in; each
                // Step4 event starts its own timer.
                Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(_ =>
                      {
                          EventSystem.Publish(new RemoveCacheEvent());
                      }).AddTo(Disposer);
            }
            // Once condiments are in, disabling the wok destroys it one frame later. This
            // subscription is added again on every wok progression event that finds a wok.
            if (wokComponent != null)
            Observable.Where(wokComponent.OnDisableAsObservable(), _ =>
                       wokComponent.State.Value == WokState.AddedCondiments)
                      .DelayFrame(1).Subscribe(_ => {
                        UnityEngine.Object.Destroy(wokComponent.gameObject);
                      }).AddTo(Disposer).AddTo(wokComponent.Disposer);

            // Updated on every event, including the early return above, so the Stage2 check always
            // compares against the event just before.
            previousStepStage = e.State;                        
        }).AddTo(Disposer);
    }
}
