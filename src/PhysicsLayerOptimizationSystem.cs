/*
 * Spreads food rigidbodies across several physics layers and widens layer masks so that anything
 * already targeting the base food layer also covers CombinedFoodLayer. An entity with both
 * AbsorbComponent and PhysicsLayerEffectorComponent moves the items it absorbs in blocks of
 * MaxItemsPerLayer, cycling through the effector's layers. Lettuce rigidbodies instead alternate
 * one by one between the two FoodLayers. The drag, drag-tap, absorb, stir, pour-particle and
 * mesh-combine masks are each widened once, when their entity joins its group. All of this runs in
 * OnEnable subscriptions built on the groups created in Initialize.
 */
using System;
using System.Linq;
using AlphaECS.Unity;
using AlphaECS;
using UniRx;
using UnityEngine;
using Zenject;

public class PhysicsLayerOptimizationSystem : SystemBehaviour
{
    /// <summary>
    /// The two layers that lettuce rigidbodies alternate between. It is filled in Initialize, so it
    /// is only usable after that runs.
    /// </summary>
    private int[] FoodLayers;
    private IGroup Food;
    private IGroup Lettuce;
    private IGroup Draggables;
    private IGroup DragTaps;
    private IGroup Pourers;
    private IGroup Absorbers;
    private IGroup PhysicsAbsorbers;
    private IGroup Stirrers;
    private IGroup PourableParticles;
    private IGroup CombinableMeshes;

    /// <summary>
    /// Set from the entity emitted by StreamSystem.CameraReady and stays null until that stream
    /// emits.
    /// </summary>
    private CameraComponent MainCamera;

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    [SerializeField]
    private int MaxItemsPerLayer = 5;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        FoodLayers = new[]
        {
            LayerUtilities.FoodLayer00,
            LayerUtilities.FoodLayer01
        };

        this.Food = this.CreateGroup(typeof(Rigidbody));
        this.Lettuce = this.CreateGroup(typeof(ViewComponent), typeof(LettuceComponent));
        this.Draggables = this.CreateGroup(typeof(DragComponent));
        this.DragTaps = this.CreateGroup(typeof(DragTapComponent));
        this.Pourers = this.CreateGroup(typeof(PourComponent));
        this.Absorbers = this.CreateGroup(typeof(AbsorbComponent));
        // These entities are also in Absorbers, so they get per-item layer assignment on top of
        // the mask widening that every absorber receives.
        this.PhysicsAbsorbers = this.CreateGroup(typeof(AbsorbComponent), typeof(PhysicsLayerEffectorComponent));
        this.Stirrers = this.CreateGroup(typeof(StirrerComponent));
        this.PourableParticles = this.CreateGroup(typeof(PourableParticlesComponent));
        this.CombinableMeshes = this.CreateGroup(typeof(CombineMeshComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        this.StreamSystem.CameraReady
            .Subscribe((IEntity entity) =>
            {
                this.MainCamera = entity.GetComponent<CameraComponent>();
            })
            .AddTo(Disposer);

        this.PhysicsAbsorbers
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var state = entity.GetComponent<AbsorbComponent>();
                var physicsLayerEffector = entity.GetComponent<PhysicsLayerEffectorComponent>();
                // Keeps the entries of Layers.Integers that appear in the effector's Layers, in
                // Layers.Integers order. The array is fixed when the entity is added.
                var foodLayers = Layers.Integers.Where((int value) => physicsLayerEffector.Layers.Contains(value))
                    .ToArray();

                // These counters live in this closure, so each absorber entity keeps its own place
                // in the rotation.
                var currentLayerIndex = 0;
                var itemsInLayer = 0;

                state.Items
                    .ObserveAdd()
                    .Subscribe((CollectionAddEvent<GameObject> evt) =>
                    {
                        var rb = evt.Value.GetComponent<Rigidbody>();
                        
                        if (rb == null)
                        {
                            return;
                        }

                        // Only items still on the base food layer are moved, so an item already on
                        // another layer is neither reassigned nor counted.
                        if (rb.gameObject.layer != LayerUtilities.FoodLayer)
                        {
                            return;
                        }


                        // The wrap check runs before assignment because a full block pushes the
                        // index past the end. For example, with two layers and 5 per block, items
                        // 1-5 go to layer 0 and items 6-10 go to layer 1. Item 11 then finds index
                        // 2 and wraps to 0.
                        if (currentLayerIndex > foodLayers.Length - 1)
                        {
                            currentLayerIndex = 0;
                        }

                        rb.gameObject.SetLayer(foodLayers[currentLayerIndex]);

                        itemsInLayer++;

                        // With 5, items 1 to 5 go to the first layer and item 6 to the next.
                        if (itemsInLayer >= MaxItemsPerLayer)
                        {
                            itemsInLayer = 0;

                            currentLayerIndex++;
                        }
                    })
                    .AddTo(state.Disposer)
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);

        // Declared outside the subscription, so the rotation carries on across lettuce entities.
        // For example, a head with three food rigidbodies gets layers 00, 01, 00, and the next
        // head starts on 01.
        int lettuceLayerIndex = 0;

        this.Lettuce
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                // Searches inactive children too, but only under the first view transform.
                var rigidBodies = entity.GetComponent<ViewComponent>().Transforms.First()
                    .GetComponentsInChildren<Rigidbody>(true);

                if (rigidBodies.Length <= 0)
                    return;

                foreach (var rb in rigidBodies)
                {
                    if (rb.gameObject.layer != LayerUtilities.FoodLayer)
                        continue;

                    rb.gameObject.SetLayer(FoodLayers[lettuceLayerIndex]);

                    lettuceLayerIndex++;

                    // Unlike the absorber rotation, this one advances per rigidbody and wraps as
                    // soon as it passes the last layer.
                    if (lettuceLayerIndex > FoodLayers.Length - 1)
                        lettuceLayerIndex = 0;
                }
            })
            .AddTo(Disposer);

        this.Draggables
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var draggable = entity.GetComponent<DragComponent>();

                // Only masks that already include the base food layer are widened, and OR-ing
                // keeps their existing bits.
                if (draggable.draggerMask.Contains(LayerUtilities.FoodLayer))
                    draggable.draggerMask |= LayerUtilities.CombinedFoodLayer;

                if (draggable.releaseMask.Contains(LayerUtilities.FoodLayer))
                    draggable.releaseMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);

        this.DragTaps
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var draggable = entity.GetComponent<DragTapComponent>();

                // Tap picking adds the variant without the base layer, while the constrain mask
                // gets the full combined layer.
                if (draggable.LayerMask.Contains(LayerUtilities.FoodLayer))
                    draggable.LayerMask |= LayerUtilities.CombinedFoodLayerWithoutBase;

                if (draggable.ConstrainMask.Contains(LayerUtilities.FoodLayer))
                    draggable.ConstrainMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);

        this.Absorbers
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var absorber = entity.GetComponent<AbsorbComponent>();

                if (absorber.layerMask.Contains(LayerUtilities.FoodLayer))
                    absorber.layerMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);

        this.Stirrers
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var stirrer = entity.GetComponent<StirrerComponent>();

                if (stirrer.LayerMask.Contains(LayerUtilities.FoodLayer))
                    stirrer.LayerMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);

        this.PourableParticles
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var particles = entity.GetComponent<PourableParticlesComponent>();

                if (particles.LayerMask.Contains(LayerUtilities.FoodLayer))
                    particles.LayerMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);

        this.CombinableMeshes
            .OnAdd()
            .Subscribe((IEntity entity) =>
            {
                var absorber = entity.GetComponent<CombineMeshComponent>();

                if (absorber.layerMask.Contains(LayerUtilities.FoodLayer))
                    absorber.layerMask |= LayerUtilities.CombinedFoodLayer;
            })
            .AddTo(Disposer);
    }
}
