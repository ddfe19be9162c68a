/*
 * Runs one blender. Blade tool instances are pooled per prefab, and a selected blade is mounted
 * under the blender's blade transform. A speed button turns into blender Speed and Power. While
 * the blender runs, liquid capacity fills frame by frame, and the liquid color is mixed from the
 * absorbed items' colors, weighted by volume. Initialize builds the entity groups that OnEnable
 * subscribes to. Pool, BladeTool and BladePrefab are shared by the recipe warm-up, blade selection
 * and camera cleanup handlers. Only the first blender entity added is set up, and on it Speed
 * drives the fill loop, CurrentCapacity drives Percent, and Percent reaching 1 spins Speed down to
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using UnityEngine.EventSystems;
using Component = UnityEngine.Component;

public class BlenderSystem : SystemBehaviour
{
    private IGroup IngredientInitVolumeEntities;
    private IGroup BlenderButtonEntities;
    private IGroup BlenderEntities;
    private IGroup BladeEntities;
    /// <summary>
    /// Inactive blade tool instances keyed by the prefab they came from. Warm-up and returning the
    /// mounted blade fill it, mounting a blade takes an instance out, and an idle Cleaning camera
    /// empties it.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// The blade instance currently mounted in the blender; BladePrefab below is its source prefab
    /// and the key under which delayedDisable returns it to Pool.
    /// </summary>
    GameObject BladeTool;
    GameObject BladePrefab;
    /// <summary>
    /// Holds the current recipe's warm-up subscription, so a new recipe or a cleanup can drop it
    /// without touching the other subscriptions.
    /// </summary>
    CompositeDisposable ToolDisposer = new CompositeDisposable();

    /// <summary>
    /// Number of instances created for a prefab the first time it is warmed up.
    /// </summary>
    const int WarmUpCount = 1;
    /// <summary>
    /// SelectedTools receives Pool's own list through TryGetValue, so edits to it change the pooled
    /// list. RemoveTools collects null entries during enumeration so they are removed afterwards,
    /// because changing a List while enumerating it throws.
    /// </summary>
    List<GameObject> SelectedTools = new List<GameObject>();
    List<GameObject> RemoveTools = new List<GameObject>();

    /// <summary>
    /// Shader property id of the liquid color, cached in Initialize before any subscription reads
    /// or writes it.
    /// </summary>
    private int LiquidColorID;

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    [Inject]
    public CameraEntities CameraEntities { get; set; }
    [Inject] StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Creates the groups OnEnable relies on; each group yields entities that carry every listed
    /// component type.
    /// </summary>
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        LiquidColorID = Shader.PropertyToID("_Color1");
        BladeEntities = CreateGroup(typeof(BladeComponent), typeof(StageToggle));
        BlenderEntities = CreateGroup(typeof(BlenderComponent), typeof(StageToggle), typeof(Animator));
        BlenderButtonEntities = CreateGroup(typeof(BlenderButtonComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // When the camera settles idle on a Cleaning target, the warm-up subscription is dropped
        // and every pooled list goes to DestroyUtilities.Destroy with no delay. ToList copies the
        // value lists before Pool.Clear, so the coroutine still receives them.
        StreamSystem.CameraStream.Subscribe((CameraComponent cc) =>
                {
                    if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;

                    ToolDisposer.Clear();
                    StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0));
                    Pool.Clear();
                }

        ).AddTo(Disposer);

        // For each started recipe, replaces the previous warm-up with one that accepts blades
        // without a recipe tag, or tagged with this recipe's name, and having a prefab.
        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            var recipeTag = e.GetComponent<RecipeTagComponent>();

            ToolDisposer.Clear();
            BladeEntities.OnAdd().Where(entity => !entity.HasComponent<RecipeTagComponent>()
                         || (entity.HasComponent<RecipeTagComponent>()
                         && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName)
            ).Select(entity => entity.GetComponent<BladeComponent>()).Where(b => b.BladePrefab != null).Subscribe(b =>
                {
                    // The first sighting of a prefab creates WarmUpCount inactive instances under
                    // this system's transform. A prefab already pooled only has its live instances
                    // deactivated.
                    if (!Pool.ContainsKey(b.BladePrefab))
                    {
                        var tools = !Pool.ContainsKey(b.BladePrefab) ? new List<GameObject>() : Pool[b.BladePrefab];

                        for (int i = 0; i < WarmUpCount; i++)
                        {
                            var tool = PrefabFactory.Instantiate(b.BladePrefab, transform, true);
                            tool.SetActive(false);

                            tools.Add(tool);
                        }

                        Pool.Add(b.BladePrefab, tools);
                    }
                    else
                    {
                        foreach (var tool in Pool[b.BladePrefab])
                        {
                            if (tool != null)
                            {
                                tool.SetActive(false);
                            }


                        }
                    }
                }

            ).AddTo(Disposer).AddTo(ToolDisposer);
        }

        ).AddTo(Disposer);

        // First() limits setup to the first blender entity added. All the locals below belong to
        // that blender and are captured by its closures.
        BlenderEntities.OnAdd().First().Subscribe(entity =>
            {
                // Fill height in 0..1, written by the CurrentCapacity handler and read every frame
                // by the height animation loop.
                var liquidPercent = 0f;
                float liquidAlpla = 1f;
                // Capacity added to the target for each outside food item that is not mush.
                float unitVolume = 800f;
                // The liquid starts white with zero alpha; ingredient mixing later sets alpha to
                // liquidAlpla.
                Color liquidColor = new Color(1f, 1f, 1f, 0f);
                // disposer owns only the current per-frame fill loop. wasRunning is null until the
                // first Speed value, so that first value, even 0, goes through the start/stop
                // branch.
                CompositeDisposable disposer = new CompositeDisposable();
                bool? wasRunning = null;
                var animator = entity.GetComponent<Animator>();
                BlenderComponent blenderComponent = entity.GetComponent<BlenderComponent>();
                AbsorbComponent absorbComponent = blenderComponent.GetComponentInChildren<AbsorbComponent>();
                // Uses the first camera entity's component; the outside-food filter reads it on
                // every event, so a camera entity must exist when the blender is added.
                CameraComponent cameraComponent = CameraEntities.Entities.Select(com => com.GetComponent<CameraComponent>()).FirstOrDefault();

                // Writes to sharedMaterial, so every renderer using that material shows the same
                // liquid color.
                blenderComponent.liquidRenderer.sharedMaterial.SetColor(LiquidColorID, liquidColor);


                // Only while the camera targets the Blender: opens the lid if it is closed, adds
                // unitVolume to TargetCapacity for non-mush food, and records the component once.
                // Capacity grows on every event, so two non-mush events add 1600.
                EventSystem.OnEvent<OutsideFoodComponentAdd>().Where(_ => cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Blender).Subscribe(evt =>
                        {
                            var component = evt.OutsideFoodComponent;

                            if (!blenderComponent.IsOpen.Value)
                            {

                                blenderComponent.IsOpen.Value = !blenderComponent.IsOpen.Value;
                            }

                            if (component.Prefab.GetComponent<FoodTypeComponent>().Type != FoodType.Mush)
                            {
                                blenderComponent.TargetCapacity += unitVolume;
                            }

                            if (!blenderComponent.OutsideFoodComponentCollection.Contains(component))
                            {
                                blenderComponent.OutsideFoodComponentCollection.Add(component);
                            }
                        }


                );

                // For each blade entity, a click on the blade turns its toggle on. The toggle's
                // off-to-on edge first returns the mounted blade to Pool and then mounts one of
                // this blade's pooled instances.
                BladeEntities.OnAdd().Subscribe(bladeEntity =>
                {
                    var bladeComponent = bladeEntity.GetComponent<BladeComponent>();
                    var toggle = bladeEntity.GetComponent<StageToggle>();
                    // Emits true once per off-to-on change; DistinctUntilChanged drops repeated on
                    // values.
                    IObservable<bool> click = toggle.isOn.DistinctUntilChanged().Where(b => b).Select(_ => true);

                    // Carries true on a click and false when the blade component is disabled.
                    IObservable<bool> delayedDisable = Observable.Merge(
                       click,
                       bladeComponent.OnDisableAsObservable().Select(_ => false)
                    );

                    bladeComponent

                        .OnPointerClickAsObservable().Where(_ => !toggle.IsOn).Subscribe(_ =>
                        {
                            toggle.IsOn = true;
                        }

                        ).AddTo(Disposer).AddTo(toggle.Disposer);

                    // Subscribed before the click handler below, so for the same click the old
                    // blade is pooled under its old prefab key before BladePrefab is overwritten.
                    delayedDisable

                        .Subscribe(b =>
                        {
                            if (BladeTool != null && BladePrefab != null)
                            {
                                BladeTool.SetActive(false);
                                if (!Pool.ContainsKey(BladePrefab))
                                {
                                    Pool.Add(BladePrefab, new List<GameObject>());
                                }
                                Pool[BladePrefab].Add(BladeTool);
                                BladeTool = null;
                            }

                            // A disable event (b false) switches an on toggle off; a click (b
                            // true) leaves it on.
                            if (toggle.IsOn)
                            {
                                toggle.IsOn = b;
                            }
                        }

                            ).AddTo(Disposer).AddTo(bladeComponent.Disposer);


                    // Takes the first pooled instance that is not null, and drops the null entries
                    // it passes on the way.
                    click.Where(_ => bladeComponent.BladePrefab != null).Subscribe(_ =>
                        {

                            BladePrefab = bladeComponent.BladePrefab;

                            // When no list exists for the prefab, nothing is mounted and BladeTool
                            // stays as delayedDisable left it.
                            if (Pool.TryGetValue(BladePrefab, out SelectedTools))
                            {
                                foreach (var tool in SelectedTools)
                                {
                                    if (tool != null)
                                    {
                                        BladeTool = tool;
                                        break;
                                    }
                                    else
                                    {
                                        RemoveTools.Add(tool);
                                    }
                                }

                                foreach (var tool in RemoveTools)
                                {
                                    SelectedTools.Remove(tool);
                                }

                                RemoveTools.Clear();

                                if (BladeTool != null)
                                {
                                    // Places the instance at the origin of the blender's blade
                                    // transform, takes it out of the pool and publishes the prefab
                                    // name.
                                    BladeTool.transform.SetParent(blenderComponent.bladeTransform);
                                    BladeTool.transform.localPosition = Vector3.zero;
                                    BladeTool.SetActive(true);
                                    SelectedTools.Remove(BladeTool);
                                    Pool[BladePrefab] = SelectedTools;
                                    EventSystem.Publish(new BlenderToolChanged(BladePrefab.name));
                                }
                            }
                        }

                            ).AddTo(Disposer).AddTo(bladeComponent.Disposer);
                }
                
                ).AddTo(Disposer);

                // A press turns the blender on only if it is off and at least one item is
                // absorbed; any other press turns it off. Releasing more than one second after the
                // press turns it off, so for a press at t=3.0 a release at 4.5 stops it, while a
                // quick tap leaves it running.
                BlenderButtonEntities.OnAdd().Subscribe(buttonEntity =>
                {
                    var blenderButtonComponent = buttonEntity.GetComponent<BlenderButtonComponent>();
                    var blenderToggle = buttonEntity.GetComponent<StageToggle>();
                    float enterTime = 0f;
                    Tweener tweener = null;


                    blenderButtonComponent

                        .OnPointerDownAsObservable().Subscribe(_ =>
                        {
                            if (!blenderToggle.IsOn && absorbComponent.Items.Count > 0)
                            {
                                blenderToggle.IsOn = true;
                            }
                            else
                            {
                                blenderToggle.IsOn = false;
                            }
                            enterTime = Time.time;
                        }

                               ).AddTo(Disposer).AddTo(blenderButtonComponent.Disposer);

                    blenderButtonComponent

                        .OnPointerUpAsObservable().Subscribe(_ =>
                        {
                            if (Time.time - enterTime > 1f)
                            {
                                blenderToggle.IsOn = false;
                            }
                        }

                            ).AddTo(Disposer).AddTo(blenderButtonComponent.Disposer);

                    // On: kills any spin-down tween and applies the button speed to Speed, Power
                    // and the animator. Off: Speed tweens to 0 over one second while Power and the
                    // animator speed drop to 0 at once.
                    blenderToggle.isOn.DistinctUntilChanged().Subscribe(b =>
                        {
                            if (b)
                            {
                                if (tweener != null)
                                {
                                    tweener.Kill();
                                    tweener = null;
                                }

                                blenderComponent.Speed.Value = blenderButtonComponent.Speed;
                                blenderComponent.Power.Value = blenderButtonComponent.Speed;
                                animator.SetInteger(AnimatorParameters.BlenderSpeed, blenderButtonComponent.Speed);
                            }
                            else
                            {
                                tweener = DOTween.To(
                                    () => blenderComponent.Speed.Value,
                                    setter =>
                                    {
                                        blenderComponent.Speed.Value = setter;
                                    },
                                    0f,
                                    1f);
                                blenderComponent.Power.Value = 0;
                                animator.SetInteger(AnimatorParameters.BlenderSpeed, 0);
                            }
                        }

                            ).AddTo(Disposer).AddTo(blenderComponent.Disposer).AddTo(blenderButtonComponent.Disposer);

                }

                ).AddTo(Disposer).AddTo(blenderComponent.Disposer);

                // Each absorbed item counts by its remaining slice share: Volume / StartingVolume
                // × MaxVolume, so 50 of 100 remaining with MaxVolume 400 gives 200. Items carrying
                // a FoodTypeCollection are ingredients poured straight into the liquid.
                absorbComponent.Items.ObserveAdd().Select(x => x.Value).Subscribe(i =>
                    {
                        bool useIngredient = i.GetComponent<FoodTypeCollection>() != null;
                        var sliceComponent = i.GetComponent<SliceComponent>();
                        var volumeComponent = i.GetComponent<VolumeComponent>();
                        var ingredientVolume = sliceComponent.Volume.Value / sliceComponent.StartingVolume * volumeComponent.MaxVolume;

                        if (useIngredient)
                        {
                            // The ingredient raises target and current capacity together.
                            // ingredientVolume is then reset to the increase CurrentCapacity
                            // actually shows.
                            blenderComponent.TargetCapacity += ingredientVolume;

                            var currentCapacity = blenderComponent.CurrentCapacity.Value;
                            blenderComponent.CurrentCapacity.Value += ingredientVolume;
                            ingredientVolume = blenderComponent.CurrentCapacity.Value - currentCapacity;

                            // Adds each of the item's food types to MushInsideList once.
                            foreach (var foodType in i.GetComponent<FoodTypeCollection>().FoodTypes)
                            {
                                if (!blenderComponent.MushInsideList.Contains(foodType))
                                {
                                    blenderComponent.MushInsideList.Add(foodType);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            {
                                // Mixes a volume-weighted average: the old color weighted by the
                                // previous capacity and the item's color by the added volume, both
                                // over the new capacity. From 600 to 800 that is 0.75 old plus
                                // 0.25 new; alpha is then forced to liquidAlpla.
                                Color color =
                                    blenderComponent.liquidRenderer.sharedMaterial.GetColor(LiquidColorID);
                                color = (currentCapacity / blenderComponent.CurrentCapacity.Value * blenderComponent.liquidRenderer.sharedMaterial.GetColor(LiquidColorID)) +
                                        (ingredientVolume / blenderComponent.CurrentCapacity.Value * i.GetComponent<ColorComponent>().BlenderColor.Value);
                                color.a = liquidAlpla;

                                if (blenderComponent.CurrentCapacity.Value > blenderComponent.maxCapacity)
                                {
                                    blenderComponent.liquidRenderer.sharedMaterial.SetColor(LiquidColorID, color);
                                }

                                blenderComponent.liquidRenderer.sharedMaterial.SetColor(LiquidColorID, color);
                            }

                            // The poured ingredient is hidden and its transform published.
                            i.SetActive(false);
                            EventSystem.Publish(new BlenderMushAdded(new Transform[] { i.transform }));

                        }



                        // targetColor, which the fill loop lerps toward, starts as the liquid
                        // color scaled by CurrentCapacity / TargetCapacity. Each other
                        // non-ingredient item then adds its color scaled by its volume share, so
                        // current 400 with target 800 and a 400-volume red item gives half liquid
                        // color plus half red.
                        blenderComponent.targetColor = blenderComponent.CurrentCapacity.Value / blenderComponent.TargetCapacity * blenderComponent.liquidRenderer.sharedMaterial.GetColor(LiquidColorID);
                        blenderComponent.targetColor.a = liquidAlpla;

                        foreach (var item in absorbComponent.Items)
                        {
                            // Ingredient items are skipped because their color is already in the
                            // liquid color.
                            if (useIngredient && item == i) continue;

                            if (item.GetComponent<FoodTypeCollection>() != null) continue;

                            var sliceComponent1 = item.GetComponent<SliceComponent>();
                            var volumeComponent1 = item.GetComponent<VolumeComponent>();
                            var ingredientVolume1 = item.GetComponent<SliceComponent>().Volume.Value / sliceComponent1.StartingVolume * volumeComponent1.MaxVolume / blenderComponent.TargetCapacity;
                            blenderComponent.targetColor += ingredientVolume1 * item.GetComponent<ColorComponent>().BlenderColor.Value;
                            blenderComponent.targetColor.a = liquidAlpla;
                        }

                    }

                    ).AddTo(Disposer).AddTo(absorbComponent.Disposer).AddTo(blenderComponent.Disposer);

                // While the running state (speed above 0) is unchanged, only the wave speed is
                // updated. A switch between running and stopped starts or ends the fill loop.
                blenderComponent.Speed.DistinctUntilChanged().Subscribe(speed =>
                    {
                        if (wasRunning == (speed > 0))
                        {
                            animator.SetFloat(AnimatorParameters.BlenderWaveSpeed, speed);
                            return;
                        }
                        wasRunning = speed > 0;

                        // Ends the previous per-frame fill loop so only one runs each time the
                        // blender starts.
                        disposer.Clear();

                        if (speed > 0)
                        {
                            // Starting: the light turns amber over half a second, and the loop
                            // below runs each frame while Speed stays above 0.
                            blenderComponent.OnLight.DOColor(new Color(0.8f, 0.5f, 0.05f), 0.5f);

                            Observable.EveryUpdate().TakeWhile(_ => blenderComponent.Speed.Value > 0).Subscribe(_ =>
                            {
                                // Raises CurrentCapacity by Velocity per second, clamped to [0,
                                // TargetCapacity]. Percent is the fill ratio after both values are
                                // clamped to maxCapacity: current 300, target 600 and max 1000
                                // give 0.3 / 0.6 = 0.5, and the color moves halfway from its
                                // current value toward targetColor that frame.
                                if (blenderComponent.CurrentCapacity.Value <= blenderComponent.TargetCapacity)
                                {
                                    blenderComponent.CurrentCapacity.Value = Mathf.Clamp(blenderComponent.CurrentCapacity.Value + blenderComponent.Velocity * Time.deltaTime, 0, blenderComponent.TargetCapacity);


                                    var evalCapacity = Mathf.Clamp01(blenderComponent.CurrentCapacity.Value / blenderComponent.maxCapacity);
                                    var evalTargetCapacity = Mathf.Clamp01(blenderComponent.TargetCapacity / blenderComponent.maxCapacity);
                                    blenderComponent.Percent.Value = Mathf.Clamp01(evalCapacity / evalTargetCapacity);
                                    blenderComponent.liquidRenderer.sharedMaterial.SetColor(LiquidColorID, Color.Lerp(blenderComponent.liquidRenderer.sharedMaterial.GetColor(LiquidColorID),
                                        blenderComponent.targetColor, blenderComponent.Percent.Value));
                                }

                                foreach (var item in absorbComponent.Items)
                                {
                                    // Starts a new one-second shake on each item every running
                                    // frame; the orbit step is 8 degrees per frame, so its rate
                                    // follows the frame rate.
                                    item.transform.DOShakeRotation(1f, new Vector3(0.3f, 0.5f, 0.3f), 10, 90f, true);
                                    // Items orbit the mounted BladeTool; the orbit is skipped
                                    // while no blade is mounted.
                                    if (BladeTool != null)
                                    {
                                        item.transform.RotateAround(BladeTool.transform.position, Vector3.up, 8f);
                                    }
                                }


                            }

                            ).AddTo(Disposer).AddTo(blenderComponent.Disposer).AddTo(disposer);

                            // Publishes the absorbed items' transforms once, when the blender
                            // starts.
                            EventSystem.Publish(new BlenderSpeedChangedAboveZeroEvent(absorbComponent.Items.Select(x => x.transform).ToArray()));
                        }
                        else
                        {
                            // Stopping: the light turns grey, every blender button toggle is
                            // switched off, and BlendCompleted carries the capacity reached.
                            blenderComponent.OnLight.DOColor(new Color(0.5f, 0.5f, 0.5f), 0.5f);

                            foreach (var blenderToggle in BlenderButtonEntities.Entities.Select(e => e.GetComponent<StageToggle>()))
                            {
                                blenderToggle.IsOn = false;
                            }

                            EventSystem.Publish(new BlendCompleted(blenderComponent.CurrentCapacity.Value));
                        }

                        animator.SetFloat(AnimatorParameters.BlenderWaveSpeed, speed);
                    }

                    ).AddTo(Disposer).AddTo(blenderComponent.Disposer);

                // Keeps Percent and liquidPercent in step with capacity. Zero resets both, exactly
                // reaching TargetCapacity forces Percent to 1, and any nonzero value gives
                // liquidPercent relative to maxCapacity, so 250 of 1000 gives 0.25.
                blenderComponent.CurrentCapacity.DistinctUntilChanged().Subscribe((v) =>
                    {
                        if (v == 0)
                        {
                            blenderComponent.Percent.Value = 0;
                            liquidPercent = 0;
                        }
                        else
                        {
                            if (v == blenderComponent.TargetCapacity)
                            {
                                blenderComponent.Percent.Value = 1;
                            }

                            liquidPercent = Mathf.Clamp01(v / blenderComponent.maxCapacity);
                        }
                    }

                    ).AddTo(Disposer).AddTo(blenderComponent.Disposer);

                // Each frame plays the height state on layer 4 at normalized time liquidPercent,
                // so the animation works as a fill gauge. The loop stops once the animator is
                // destroyed.
                Observable.EveryUpdate().TakeWhile(_ => animator != null).Subscribe(_ =>
                    {

                        animator.Play(AnimatorParameters.HeightAnimation, 4, liquidPercent);
                    }

                    ).AddTo(Disposer).AddTo(blenderComponent.Disposer);

                blenderComponent.Percent.DistinctUntilChanged().Subscribe(progress =>
                    {
                        // Reaching 1 spins Speed down to 0 over one second; the Speed handler then
                        // ends the fill loop and publishes BlendCompleted. If any absorbed item
                        // carries a FoodTypeCollection, the handler returns here before the hiding
                        // step below.
                        if (progress >= 1f)
                        {
                            DOTween.To(
                                () => blenderComponent.Speed.Value,
                                setter =>
                                {
                                    blenderComponent.Speed.Value = setter;
                                },
                                0f,
                                1f);
                            foreach (var i in absorbComponent.Items)
                            {
                                if (i.GetComponent<FoodTypeCollection>() != null) return;
                            }
                        }

                        // Above 0.7 every absorbed item is hidden, so the solid pieces disappear
                        // once the fill passes 70% of the target.
                        if (progress > 0.7f)
                        {
                            foreach (var i in absorbComponent.Items)
                            {
                                i.gameObject.SetActive(false);
                            }
                        }
                    }
                    ).AddTo(Disposer).AddTo(blenderComponent.Disposer);
            }
            ).AddTo(Disposer);
    }

}
