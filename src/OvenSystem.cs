/*
 * Runs an oven in a cooking stage: it keeps pools of inactive tool instances per prefab, animates
 * the door, runs a heating cycle of fixed length, cycles heat levels from the control button and
 * swaps which pooled tool sits in the oven. Initialize must run before OnEnable, because OnEnable
 * subscribes to the two groups it creates. The Pool dictionary is shared state: it is filled when
 * a recipe starts, emptied when the camera settles idle on the cleaning target, drawn from when a
 * tool toggle turns on, and refilled when a tool is put back. Most of the wiring waits until an
 * oven panel, an absorb toggle, a camera entity and an oven entity all exist, then builds per-oven
 * handlers around one reactive `tool` value holding the placed tool.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class OvenSystem : SystemBehaviour
{
    /// <summary>
    /// Number of inactive instances created for a prefab the first time a recipe shows it; with 1,
    /// each new prefab gets one hidden copy.
    /// </summary>
    const int WarmUpCount = 1;
    /// <summary>
    /// Seconds a heating run lasts before it ends by itself, and the divisor of the completion
    /// ratio: a run switched off after 5 seconds reports 0.5.
    /// </summary>
    const float CostTime = 10;

    IGroup OvenEntities;
    IGroup OvenToolEntities;

    /// <summary>
    /// Maps each tool prefab to its spare inactive instances; an instance is removed from its list
    /// while placed in the oven and appended again when taken out.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Holds only the current recipe's warm-up subscription, so a new recipe or a cleaning pass can
    /// drop it without touching the rest.
    /// </summary>
    CompositeDisposable ToolDisposer = new CompositeDisposable();

    /// <summary>
    /// Reused as the out target of Pool.TryGetValue, so it refers to the pool's own list for the
    /// selected prefab. RemoveTools collects entries to strip from that list and is cleared after
    /// each use.
    /// </summary>
    List<GameObject> SelectedTools = new List<GameObject>();
    List<GameObject> RemoveTools = new List<GameObject>();

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    [Inject]
    public CameraEntities CameraEntities { get; set; }

    [Inject]
    StreamSystem StreamSystem { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // An entity must carry all four types to count as an oven; the handlers read each of them.
        OvenEntities = CreateGroup(
            typeof(HeaterComponent),
            typeof(OvenComponent),
            typeof(StageToggle),
            typeof(Animator)
        );

        OvenToolEntities = CreateGroup(
            typeof(OvenToolComponent),
            typeof(StageToggle)
        );
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Both streams are joined below with the camera and oven groups, so nothing oven-specific
        // is wired until the panel and the absorb toggle exist.
        var ovenPanelStream = StageToggleEntities.GetStageToggleAsync("OvenPanel");
        var ovenAbsorbToggleStream = StageToggleEntities.GetStageToggleAsync("Oven/Absorb");

        StreamSystem.CameraStream
            .Subscribe(cc =>
            {
                if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning)
                {
                    return;
                }

                if (cc.State.Value != CameraState.Idle)
                {
                    return;
                }

                // Only when the camera is idle on the cleaning target: drop the warm-up
                // subscription, pass a snapshot of every pooled list to the destroy coroutine,
                // then empty the dictionary. The ToList copy keeps the lists reachable after
                // Pool.Clear.
                ToolDisposer.Clear();
                StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0));
                Pool.Clear();
            })
            .AddTo(Disposer);

        StreamSystem.RecipeStartedAndFaded
            .Where(e => e != null)
            .Subscribe(e =>
            {
                var recipeTag = e.GetComponent<RecipeTagComponent>();
                // Each new recipe replaces the previous warm-up subscription. Tool entities
                // without a recipe tag are accepted for any recipe; tagged ones only when their
                // RecipeName matches the recipe that started.
                ToolDisposer.Clear();
                OvenToolEntities.OnAdd()
                .Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName))
                .Select(entity => entity.GetComponent<OvenToolComponent>())
                .Where(ot => ot.ToolPrefab != null)
                .Subscribe(ot =>
                {
                    // A prefab seen for the first time gets WarmUpCount hidden instances under
                    // this object. A prefab already pooled just has its surviving instances
                    // hidden; the null check skips destroyed objects.
                    if (!Pool.ContainsKey(ot.ToolPrefab))
                    {
                        var tools = (!Pool.ContainsKey(ot.ToolPrefab) ? new List<GameObject>() : Pool[ot.ToolPrefab]);
                        for (var i = 0; i < WarmUpCount; i++)
                        {
                            var tool = PrefabFactory.Instantiate(ot.ToolPrefab, this.transform);
                            tool.SetActive(false);
                            tools.Add(tool);
                        }
                        Pool.Add(ot.ToolPrefab, tools);
                    }
                    else
                    {
                        foreach (var tool in Pool[ot.ToolPrefab])
                        {
                            if (tool != null)
                            {
                                tool.SetActive(false);
                            }
                        }
                    }
                })
                .AddTo(Disposer)
                .AddTo(ToolDisposer);
            })
            .AddTo(Disposer);

        // The selector runs once all four streams have emitted and again whenever any of them
        // emits, so each new camera or oven entity gets a fresh set of handlers with its own local
        // state. Its return value is discarded by the empty Subscribe.
        ovenPanelStream.CombineLatest(ovenAbsorbToggleStream, CameraEntities.OnAdd(), OvenEntities.OnAdd(), (ovenPanel, ovenAbsorbToggle, nestedCameraEntity, ovenEntity) =>
        {
            var cameraComponent = nestedCameraEntity.GetComponent<CameraComponent>();
            var absorbComponent = ovenAbsorbToggle.GetComponent<AbsorbComponent>();
            var heaterComponent = ovenEntity.GetComponent<HeaterComponent>();
            var ovenComponent = ovenEntity.GetComponent<OvenComponent>();
            var toggle = ovenEntity.GetComponent<StageToggle>();
            var animator = ovenEntity.GetComponent<Animator>();
            // The tool currently standing in this oven; null means the oven is empty. Every
            // handler below reads or replaces it.
            var tool = new ReactiveProperty<OvenTool>();

            // Time.time at the last start of heating, used for the completion ratio.
            var startTime = 0f;

            // Holds only the auto-finish timer, and is cleared when heating stops, so a timer left
            // over from an earlier run cannot end a later one.
            var disposer = new CompositeDisposable();

            // Prefab of the tool currently selected; the placed instance goes back into Pool under
            // this key.
            var toolPrefab = default(GameObject);

            var dragTap = ovenComponent.GetComponentInChildren<DragTapComponent>();
            // The drag area as first found, restored whenever the selected tool has no Constrain
            // of its own.
            var constrain = dragTap.ConstrainArea;

            // オーブンの開閉
            ovenComponent.IsOpen
            .DistinctUntilChanged()
            .Subscribe(b =>
            {
                // The animator is enabled before each door change. DistinctUntilChanged lets only
                // real open or close transitions animate and publish events.
                animator.enabled = true;
                animator.SetBool(AnimatorParameters.IsOpen, b);

                if (b)
                {
                    EventSystem.Publish(new OvenOpenedEvent());
                }
                else
                {
                    EventSystem.Publish(new OvenClosedEvent());
                }
            })
            .AddTo(Disposer)
            .AddTo(ovenComponent.Disposer)
            .AddTo(ovenPanel.Disposer);

            // オーブンの起動
            toggle.isOn
            .DistinctUntilChanged()
            .Subscribe(b =>
            {
                if (b)
                {
                    // 起動
                    startTime = Time.time;
                    // Heating closes the door first. The timer's TakeWhile lets the finish step
                    // through only if the toggle is still on when CostTime has passed.
                    ovenComponent.IsOpen.Value = false;
                    animator.SetBool(AnimatorParameters.IsOn, true);
                    ovenComponent.Light.Light.material = ovenComponent.Light.CookingOn;
                    Observable.Timer(TimeSpan.FromSeconds(CostTime))
                    .TakeWhile(_ => toggle.IsOn)
                    .Subscribe(_ =>
                    {
                        // 終了処理, 調理成功
                        toggle.IsOn = false;
                        ovenComponent.Light.Light.material = ovenComponent.Light.FinshOn;
                    })
                    .AddTo(Disposer)
                    .AddTo(toggle.Disposer)
                    .AddTo(ovenPanel.Disposer)
                    .AddTo(disposer);

                    EventSystem.Publish(new OvenHeatingStarted());
                }
                else
                {
                    // 終了
                    disposer.Clear();
                    animator.SetBool(AnimatorParameters.IsOn, false);
                    if (tool.Value != null)
                    {
                        foreach (var i in tool.Value.Smokes)
                        {
                            i.Stop();
                        }

                        foreach (var i in tool.Value.Oils)
                        {
                            i.Stop();
                        }
                    }
                    heaterComponent.HeatIntensity.Value = 0;

                    EventSystem.Publish(new OvenHeatingCompleted((Time.time - startTime) / CostTime, absorbComponent.Items.ToArray()));
                }
            })
            .AddTo(Disposer)
            .AddTo(toggle.Disposer)
            .AddTo(ovenPanel.Disposer);


            // オーブンのドアをタップした時のイベント
            ovenComponent.OvenDoor
            .OnPointerClickAsObservable()
            .Where(_ => !toggle.IsOn)
            .Subscribe(_ =>
            {
                // The door can be toggled only while not heating. Intensity is reset to 0 so the
                // next button press starts a run rather than opening the door.
                ovenComponent.IsOpen.Value = !ovenComponent.IsOpen.Value;
                animator.SetFloat(AnimatorParameters.Intensity, 0);
            })
            .AddTo(Disposer)
            .AddTo(ovenComponent.Disposer);


            // オーブンの操作パネルをタップした時のイベント
            ovenComponent.OvenButton
            .OnPointerClickAsObservable()
            .Where(_ =>
            {
                // The button does nothing without a tool in the oven. In Step2 it also needs at
                // least one absorbed item.
                if (tool.Value == null)
                {
                    return false;
                }

                var stage = StageNavigationEntities.CurrentStepStage.Value;
                if (stage.Step == Step.Step2)
                {
                    return StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2 && absorbComponent.Items.Count > 0;
                }

                return true;
            })
            .Subscribe(_ =>
            {
                // Not heating with intensity 0: start at level 1 and switch on. Not heating with a
                // level left over from a finished run: reset to 0 and open the door. Heating: step
                // the level 1, 2, 3, then wrap, so pressing at 3 gives 4, which becomes 1.
                var intensity = 0f;
                if (!toggle.IsOn)
                {
                    if (animator.GetFloat(AnimatorParameters.Intensity) == 0)
                    {
                        intensity = 1;
                        toggle.IsOn = true;
                    }
                    else
                    {
                        intensity = 0;
                        ovenComponent.IsOpen.Value = true;
                    }
                }
                else
                {
                    intensity = animator.GetFloat(AnimatorParameters.Intensity) + 1;
                    if (intensity > 3)
                    {
                        intensity = 1;
                    }
                }

                // All smoke stops, then only the smoke for the current level plays: level 2 plays
                // Smokes[1], and a tool with two smokes shows none at level 3. All oil effects
                // play at any level above 0.
                foreach (var i in tool.Value.Smokes)
                {
                    i.Stop();
                }
                if (intensity > 0)
                {
                    var index = (int)(intensity - 1);
                    if (index < tool.Value.Smokes.Length)
                    {
                        tool.Value.Smokes[index].Play();
                    }

                    foreach (var i in tool.Value.Oils)
                    {
                        i.Play();
                    }
                }

                animator.SetFloat(AnimatorParameters.Intensity, intensity);
                // Heat scales with the level, so level 0 yields zero heat.
                heaterComponent.HeatIntensity.Value = heaterComponent.HeatConductivity * intensity;
                EventSystem.Publish(new OvenButtonClickedEvent((int)intensity));
            })
            .AddTo(Disposer)
            .AddTo(ovenComponent.Disposer)
            .AddTo(ovenPanel.Disposer);


            // オーブンを閉じるイベント
            Observable.Merge(
                // カメラがオーブンにいない時
                cameraComponent.State
                .DistinctUntilChanged()
                .Where(s => s == CameraState.Idle && cameraComponent.CameraTarget.Value.Type != CameraTargetTag.Oven)
                .Select(_ => true),
                // オーブン処理が終了した時
                tool
                .DistinctUntilChanged()
                .Where(t => t != null && heaterComponent.HeatIntensity.Value > 0)
                .Select(_ => true)
            )
            .Subscribe(_ =>
            {
                // Closing runs when the camera settles idle away from the oven, or when a new tool
                // arrives while the heater is still hot; it also resets the animator and switches
                // heating off.
                ovenComponent.IsOpen.Value = false;
                animator.SetFloat(AnimatorParameters.Intensity, 0);
                animator.SetBool(AnimatorParameters.IsOn, false);
                toggle.IsOn = false;
            })
            .AddTo(Disposer)
            .AddTo(cameraComponent.Disposer)
            .AddTo(ovenComponent.Disposer);


            // オーブンを開けるイベント
            Observable.Merge(
                // カメラがオーブンにいて調理器具が乗っていない時
                cameraComponent.State
                .DistinctUntilChanged()
                .Where(s => s == CameraState.Idle && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Oven && heaterComponent.HeatIntensity.Value == 0)
                .Select(_ => true),
                EventSystem.OnEvent<AcceptButtonClicked>()
                .Where(_ => cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Oven)
                .Select(_ => true),
                // オーブン処理が終了したら鍋を回収してもらう 
                absorbComponent.Items.ObserveRemove()
                .Where(_ => tool.Value != null)
                .Select(_ => true),
                tool
                .DistinctUntilChanged()
                .Where(t => t != null && heaterComponent.HeatIntensity.Value > 0)
                .Select(_ => true)
            )
            .Subscribe(_ =>
            {
                // Opening runs when the camera settles idle on the oven with the heater cold, when
                // Accept is pressed while the camera targets the oven, when an absorbed item is
                // removed while a tool is placed, or when a new tool arrives while hot.
                ovenComponent.IsOpen.Value = true;
            })
            .AddTo(Disposer)
            .AddTo(cameraComponent.Disposer)
            .AddTo(ovenComponent.Disposer);


            OvenToolEntities.OnAdd()
            .Subscribe(toolEntity =>
            {
                var ovenToolComponent = toolEntity.GetComponent<OvenToolComponent>();
                var toolToggle = toolEntity.GetComponent<StageToggle>();
                // Emits only on a real switch to on. The merged stream adds false when the tool
                // component is disabled during Step2.
                var toggledOnObserver = toolToggle.isOn.DistinctUntilChanged().Where(b => b).Select(_ => true);

                var toolToggledStream = Observable.Merge(
                    toggledOnObserver,
                    ovenToolComponent.OnDisableAsObservable().Where(_ => StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2).Select(_ => false)
                );

                // Releasing the pointer on a tool that is off switches it on; that is how a tool
                // gets selected.
                ovenToolComponent.OnPointerUpAsObservable()
                    .Where(_ => !toolToggle.IsOn)
                    .Subscribe(_ => toolToggle.IsOn = true)
                    .AddTo(Disposer)
                    .AddTo(toolToggle.Disposer);

                toolToggledStream
                .Subscribe(b =>
                {
                    // Puts the placed tool back: effects stop, the light goes off, and the
                    // instance is hidden and appended to its prefab's list before tool is cleared.
                    // This handler is subscribed before the take-from-pool handler below, so
                    // switching a tool on first returns the previous one.
                    if (tool.Value != null)
                    {
                        foreach (var i in tool.Value.Smokes)
                        {
                            i.Stop();
                        }

                        foreach (var i in tool.Value.Oils)
                        {
                            i.Stop();
                        }
                        ovenComponent.Light.Light.material = ovenComponent.Light.Off;
                        tool.Value.gameObject.SetActive(false);
                        // This prefab's entry is recreated if it has been removed, for example by
                        // the Pool.Clear that runs after the camera goes idle on the cleaning
                        // target.
                        if (!Pool.ContainsKey(toolPrefab))
                        {
                            Pool.Add(toolPrefab, new List<GameObject>());
                        }
                        Pool[toolPrefab].Add(tool.Value.gameObject);
                        tool.Value = default(OvenTool);
                    }

                    // A true value keeps the toggle on; a false value from a disable switches it
                    // off. A toggle that is already off is left alone.
                    if (toolToggle.IsOn)
                    {
                        toolToggle.IsOn = b;
                    }

                    EventSystem.Publish(new OvenToolChangedEvent(OvenToolType.None));
                })
                .AddTo(Disposer)
                .AddTo(ovenComponent.Disposer)
                .AddTo(ovenPanel.Disposer);

                toggledOnObserver
                .Where(_ => ovenToolComponent.ToolPrefab != null)
                .Subscribe(_ =>
                {
                    // Walks the pool list for the prefab and takes the first live instance that
                    // has an OvenTool. Destroyed or unusable entries before it are stripped, so
                    // [destroyed, A] leaves A taken and both gone from the list. An empty list
                    // changes nothing.
                    var poolTool = default(GameObject);

                    toolPrefab = ovenToolComponent.ToolPrefab;
                    if (Pool.TryGetValue(toolPrefab, out SelectedTools))
                    {
                        foreach (var i in SelectedTools)
                        {
                            if (i != null)
                            {
                                tool.Value = i.GetComponent<OvenTool>();
                                if (tool.Value != null)
                                {
                                    poolTool = i;
                                    break;
                                }
                            }
                            RemoveTools.Add(i);
                        }
                        foreach (var i in RemoveTools)
                        {
                            SelectedTools.Remove(i);
                        }
                        RemoveTools.Clear();
                        if (tool.Value != null)
                        {
                            poolTool.SetActive(true);
                            foreach (var i in tool.Value.Smokes)
                            {
                                i.Stop();
                            }
                            foreach (var i in tool.Value.Oils)
                            {
                                i.Stop();
                            }

                            ovenComponent.IsOpen.Value = true;
                            // A tool's own Constrain overrides the drag area; otherwise the
                            // original area comes back, so one tool's limits never carry over to
                            // the next.
                            if (tool.Value.Constrain != null)
                            {
                                dragTap.ConstrainArea = tool.Value.Constrain;
                            }
                            else
                            {
                                dragTap.ConstrainArea = constrain;
                            }

                            // The chosen instance leaves the list so it cannot be handed out twice
                            // while placed; the assignment stores the same list object back.
                            SelectedTools.Remove(poolTool);
                            Pool[toolPrefab] = SelectedTools;

                            EventSystem.Publish(new OvenToolChangedEvent(tool.Value.Type));
                        }
                    }
                })
                .AddTo(Disposer)
                .AddTo(ovenPanel.Disposer)
                .AddTo(ovenToolComponent.Disposer);
            })
            .AddTo(Disposer)
            .AddTo(ovenPanel.Disposer);

            // The value is ignored; the selector runs only for the subscriptions it sets up.
            return true;
        })
        .Subscribe()
        .AddTo(Disposer);
    }
}
