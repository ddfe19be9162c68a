/*
 * Turns kitchen events into AudioEvent publications for knives, cutting boards and prepared food.
 * A subscription to the progression stream keeps the current camera target, recipe and step/stage
 * in locals, and every other handler reads them through its closure. Each knife added reports its
 * type changes. The latest type is stored so that cut sounds can build their event name from it.
 * Each cut sets a one-second flag that mutes the cutting board's drop-in and drop-out sounds, so a
 * sliced piece landing on the board does not also play a drop sound.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;

public class CutFoodAudioSystem : SystemBehaviour
{
    [Inject]
    private StreamSystem StreamSystem;


    private IGroup Knives;
    private IGroup CuttingBoards;
    private IGroup Lettuce;


    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Knives = CreateGroup(typeof(KnifeComponent));

        CuttingBoards = CreateGroup(typeof(AbsorbComponent));

        Lettuce = CreateGroup(typeof(LettuceComponent));
    }


    public override void OnEnable()
    {
        base.OnEnable();

        // The closures below capture these locals rather than copies, so every handler reads the
        // values the progression subscription last wrote.
        CameraTargetTag currentTarget = CameraTargetTag.None;
        RecipeType currentRecipe = RecipeType.None;
        StepStage _stepStage = default(StepStage);
        StepStage stepStage = _stepStage;

        StreamSystem.ProgressionStream
            .Subscribe(e => {
                currentTarget = e.CameraTargetTag;
                currentRecipe = e.RecipeName;
                stepStage.Step = e.State.Step;
                stepStage.Stage = e.State.Stage;
            })
            .AddTo(Disposer);


        KnifeType knifeType = KnifeType.None;
        // Each knife gets its own type subscription, which is disposed with either the knife or
        // this system. DelayFrame(1) means the filter checks the camera target one frame after the
        // change. A type change while the camera is not on Slice plays no sound and leaves
        // knifeType unchanged.
        Knives.OnAdd().Subscribe(kc => {
            KnifeComponent c = kc.GetComponent<KnifeComponent>();

            c.Type
                .DistinctUntilChanged()
                .DelayFrame(1)
                .Where(_ => currentTarget == CameraTargetTag.Slice)
                .Subscribe(t => {
                    knifeType = t;
                    EventSystem.Publish(new AudioEvent {
                        EventName = "cuttingBoard/pickTool",
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                })
                .AddTo(c.Disposer)
                .AddTo(Disposer);
        })
            .AddTo(Disposer);


        // Is 1 for about a second after a cut sound and 0 otherwise. The drop-in and drop-out
        // handlers play only while it is 0.
        int cutDropInBuffer = 0;
        // ThrottleFirst lets the first slice through and then drops further slices for the
        // StaticVariables.TS_0_5 window, so quick repeated cuts play one sound.
        EventSystem.OnEvent<IngredientSliced>()
            .ThrottleFirst(StaticVariables.TS_0_5)
            .Subscribe(e => {

                // Only step 3, stage 4 of the pizza recipe, seen from the Recipe camera, gets the
                // preparation-board pizza sound. Every other slice uses the knife sound.
                if (currentRecipe == RecipeType.Pizza && currentTarget == CameraTargetTag.Recipe && 
                    stepStage.Step == Step.Step3 && stepStage.Stage == Stage.Stage4) {

                    EventSystem.Publish(new AudioEvent {
                        EventName = "preparationBoard/cut/Pizza",
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });

                } else {
                    // The event name comes from the enum name, e.g. KnifeType.Cleaver gives
                    // "cuttingBoard/Cleaver". If no knife type has been stored yet, it is
                    // "cuttingBoard/None".
                    EventSystem.Publish(new AudioEvent {
                        EventName = "cuttingBoard/" + knifeType.ToString(),
                        Options = new AudioOptions { PlayType = PlayType.Play }
                    });
                }



                // Every timer clears the flag when it fires, without checking for later cuts. For
                // example, cuts at 0 s and 0.6 s leave the flag at 0 from 1.0 s, not 1.6 s.
                cutDropInBuffer = 1;
                UniRx.Observable.Timer(System.TimeSpan.FromSeconds(cutDropInBuffer))
                    .Subscribe(l => {
                        cutDropInBuffer = 0;
                    })
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);


        // The absorber type is checked only once, when the entity joins the group.
        CuttingBoards.OnAdd()
            .Where(cb => cb.GetComponent<AbsorbComponent>().Type == AbsorbType.CuttingBoard)
            .Subscribe(cb => {
                AbsorbComponent i = cb.GetComponent<AbsorbComponent>();

                // Drop-in sounds are also throttled by TS_0_25, so adding several items at once
                // plays one sound.
                i.Items.ObserveAdd()
                    .Where(_ => cutDropInBuffer == 0)
                    .ThrottleFirst(StaticVariables.TS_0_25)
                    .Subscribe(_ => {
                        EventSystem.Publish(new AudioEvent {
                            EventName = "cuttingBoard/ingredients/dropIn",
                            Options = new AudioOptions { PlayType = PlayType.Play }
                        });
                    })
                    .AddTo(i.Disposer)
                    .AddTo(Disposer);

                // Removals are not throttled, so each removed item outside the cut window plays
                // its own drop-out sound.
                i.Items.ObserveRemove()
                    .Where(_ =>  cutDropInBuffer == 0)
                    .Subscribe(_ => {
                        EventSystem.Publish(new AudioEvent {
                            EventName = "cuttingBoard/ingredients/dropOut",
                            Options = new AudioOptions { PlayType = PlayType.Play }
                        });
                    })
                    .AddTo(i.Disposer)
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);


        // Bread and lettuce sounds play on every event, with no throttle, camera check or cut
        // flag.
        EventSystem.OnEvent<BreadSlicedEvent>()
            .Subscribe(_ => {
                EventSystem.Publish(new AudioEvent {
                    EventName = "preparationBoard/cut/Bread",
                    Options = new AudioOptions { PlayType = PlayType.Play }
                });
            })
            .AddTo(Disposer);


        EventSystem.OnEvent<PulledLettuceLeafEvent>()
            .Subscribe(_ => {
                EventSystem.Publish(new AudioEvent {
                    EventName = "preparationBoard/cut/Lettuce",
                    Options = new AudioOptions { PlayType = PlayType.Play }
                });
            })
            .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
