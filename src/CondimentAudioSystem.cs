/*
 * Turns activity on the preparation board into AudioEvent publications. As entities join their
 * groups, per-entity subscriptions produce sounds for picking up and applying condiments, for a
 * condiment board sliding in or out, and for selecting lettuce or bread. Global events drive the
 * dough grab and roll sounds and the pasta stirring sound. The latest station and recipe from the
 * progression stream are held in two locals that gate the stirring sound. Every subscription ends
 * with the system, and per-entity ones also end with the entity's component.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class CondimentAudioSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem;

    IGroup Condiments;
    IGroup CondimentsBox;
    IGroup CondimentBoards;
    IGroup Lettuce;
    IGroup Bread;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        Condiments = CreateGroup(typeof(CondimentComponent), typeof(DragComponent));
        CondimentsBox = CreateGroup(typeof(CondimentBoxComponent), typeof(StageToggle));
        CondimentBoards = CreateGroup(typeof(CondimentBoardComponent), typeof(MovableComponent));
        Lettuce = CreateGroup(typeof(LettuceComponent));
        Bread = CreateGroup(typeof(BreadComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Shared by the stream subscription and the stirring filter below; until the stream emits,
        // both stay None and the stirring sound stays silent.
        CameraTargetTag currentStation = CameraTargetTag.None;
        RecipeType currentRecipe = RecipeType.None;

        StreamSystem.ProgressionStream.Subscribe(s => {   
            currentStation = s.CameraTargetTag;
            currentRecipe = s.RecipeName;
        })   
        .AddTo(Disposer);

        Condiments.OnAdd().Subscribe(cc =>
        {
            var condiment = cc.GetComponent<CondimentComponent>();
            var drag = cc.GetComponent<DragComponent>();

            // Decides which trigger plays the apply sound: a pour state change when a
            // PourComponent is present, otherwise the end of a drag.
            var pour = condiment.GetComponent<PourComponent>();

            drag.Dragging
                .DistinctUntilChanged()
                .Subscribe(d =>
                {
                    // The pick sound plays only when dragging turns on.
                    if (d)
                    {
                        EventSystem.Publish(new AudioEvent()
                        {
                            EventName = $"preparationBoard/pick/{condiment.ContainerType}",
                            Options = new AudioOptions()
                            {
                                PlayType = PlayType.Play
                            }
                        });
                    }
                })
                .AddTo(Disposer)
                .AddTo(condiment.Disposer);

            if(pour != null)
            {
                // Plays once each time pouring enters Start; repeated Start values are filtered
                // out.
                pour.State.DistinctUntilChanged()
                    .Where(s => s == PourState.Start)
                    .Subscribe(_ =>
                    {
                        EventSystem.Publish(new AudioEvent()
                        {
                            EventName = $"preparationBoard/apply/{condiment.ContainerType}",
                            Options = new AudioOptions()
                            {
                                PlayType = PlayType.Play
                            }
                        });

                        // These three sauce containers also get a drop sound after
                        // StaticVariables.TS_0_75, and all three use the same drop event name.
                        if (condiment.ContainerType == ContainerType.PastaSauce ||
                            condiment.ContainerType == ContainerType.PizzaSauce ||
                            condiment.ContainerType == ContainerType.SaladDressing)
                        {
                            Observable.Timer(StaticVariables.TS_0_75)
                                .Subscribe(l => {
                                    EventSystem.Publish(new AudioEvent()
                                    {
                                        EventName = "preparationBoard/apply/PizzaSauceDrop",
                                        Options = new AudioOptions()
                                        {
                                            PlayType = PlayType.Play
                                        }
                                    });
                                })
                                .AddTo(Disposer)
                                .AddTo(condiment.Disposer);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(condiment.Disposer);
            }
            else
            {
                // Without pouring, applying means the drag ended with Release set; a drag that
                // ends without it plays nothing.
                drag.Dragging
                    .DistinctUntilChanged()
                    .Where(d => !d && drag.Release)
                    .Subscribe(d =>
                    {
                        EventSystem.Publish(new AudioEvent()
                        {
                            EventName = $"preparationBoard/apply/{condiment.ContainerType}",
                            Options = new AudioOptions()
                            {
                                PlayType = PlayType.Play
                            }
                        });
                    })
                    .AddTo(Disposer)
                    .AddTo(condiment.Disposer);
            }
        })
        .AddTo(Disposer);

        CondimentBoards.OnAdd().Subscribe(cb =>
        {
            var condimentBoard = cb.GetComponent<CondimentBoardComponent>();
            var movable = cb.GetComponent<MovableComponent>();

            // The search includes inactive children, and the visibility checks below use this
            // renderer.
            var renderer = condimentBoard.GetComponentInChildren<MeshRenderer>(true);
            // Holds a pending wait for the slide-in sound; it is disposed on every new target so
            // that an earlier wait cannot fire after the board has been sent elsewhere.
            IDisposable audioDisposer = null;

            movable.MovableTarget
                .DistinctUntilChanged()
                .Where(target => target != null)
                .Subscribe(target =>
            {
                if(audioDisposer != null)
                {
                    audioDisposer.Dispose();
                }

                // A target whose name contains "Origin" counts as sliding out, and that sound
                // plays only if the renderer is visible to some camera at that moment.
                if (target.name.Contains("Origin"))
                {
                    if (renderer.isVisible)
                    {
                        EventSystem.Publish(new AudioEvent()
                        {
                            EventName = "preparationBoard/slideOut/PizzaSauce",
                            Options = new AudioOptions() {
                            PlayType = PlayType.Play
                        }
                        });
                    }
                }
                else
                {
                    // Any other target waits for the first time the renderer becomes visible,
                    // plays the slide-in sound once, and ends.
                    audioDisposer = renderer.OnBecameVisibleAsObservable()
                    .FirstOrDefault()
                    .Subscribe(_ =>
                    {
                        EventSystem.Publish(new AudioEvent()
                        {
                            EventName = "preparationBoard/slideIn/PizzaSauce",
                            Options = new AudioOptions()
                            {
                                PlayType = PlayType.Play
                            }
                        });
                    })
                    .AddTo(Disposer)
                    .AddTo(condimentBoard.Disposer);
                }
            })
            .AddTo(Disposer)
            .AddTo(movable.Disposer);
        })
        .AddTo(Disposer);

        EventSystem.OnEvent<RollPizzaDoughStartedEvent>().Subscribe(e =>
        {
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "preparationBoard/dough/grab",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Play
                }
            });
        })
        .AddTo(Disposer);

        // While rolling events keep arriving, this plays at most one roll sound per 75 ms window.
        EventSystem.OnEvent<RollPizzaDoughInProgressEvent>().ThrottleFirst(TimeSpan.FromSeconds(0.0750f)).Subscribe(e =>
        {
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "preparationBoard/dough/roll",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Play
                }
            });
        })
        .AddTo(Disposer);

        // Fires only after rolling events stop for 50 ms, and then stops both the grab and the
        // roll sounds.
        EventSystem.OnEvent<RollPizzaDoughInProgressEvent>().Throttle(TimeSpan.FromSeconds(0.0500f)).Subscribe(e =>
        {
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "preparationBoard/dough/grab",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Stop
                }
            });
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "preparationBoard/dough/roll",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Stop
                }
            });
        })
        .AddTo(Disposer);

        Lettuce.OnAdd().Subscribe(l =>
        {
            var lettuce = l.GetComponent<LettuceComponent>();
            
            // The pick sound plays only when selection turns on, and a repeated true is ignored.
            lettuce.IsSelected
            .DistinctUntilChanged()
            .Where(i => i)
            .Subscribe(_ =>
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "preparationBoard/pick/Lettuce",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play
                    }
                });
            })
            .AddTo(Disposer)
            .AddTo(lettuce.Disposer);
        })
        .AddTo(Disposer);

        Bread.OnAdd().Subscribe(b =>
        {
            var bread = b.GetComponent<BreadComponent>();

            bread.IsSelected
            .DistinctUntilChanged()
            .Where(i => i)
            .Subscribe(_ =>
            {
                EventSystem.Publish(new AudioEvent()
                {
                    EventName = "preparationBoard/pick/Bread",
                    Options = new AudioOptions()
                    {
                        PlayType = PlayType.Play
                    }
                });
            })
            .AddTo(Disposer)
            .AddTo(bread.Disposer);
        })
        .AddTo(Disposer);

        // The stirring sound plays only for the Pasta recipe at the Recipe station, using the
        // latest values from the progression stream.
        EventSystem.OnEvent<StirrerDraggedEvent>()
        .Where(_ => currentRecipe == RecipeType.Pasta && currentStation == CameraTargetTag.Recipe)
        .Subscribe(e =>
        {
            EventSystem.Publish(new AudioEvent()
            {
                EventName = "preparationBoard/move/pasta",
                Options = new AudioOptions()
                {
                    PlayType = PlayType.Play
                }
            });
        })
        .AddTo(Disposer);
    }
   
}
