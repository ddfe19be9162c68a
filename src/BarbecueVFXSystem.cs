/*
 * Pairs each barbecue entity with a barbecue VFX entity once both have been added, then drives the
 * visuals from the barbecue's state. Changes in heat intensity set an integer animator state on
 * the barbecue. While the skewer tool is active, they also set a fall-oil ratio on the VFX
 * animator from how many items the absorb component holds. Changes in tool type reshape the smoke
 * emitter and move the fire particle object along its local z. When the absorbed item count
 * reaches zero, the oil ratio resets.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class BarbecueVFXSystem : SystemBehaviour
{
    #region PRIVATE PROPERTIES

    private IGroup BarbecueEntity { get; set; }
    private IGroup BarbecueVFXEntity { get; set; }
    /// <summary>
    /// Reassigned on every pairing, so it ends up pointing at the most recently paired VFX entity's
    /// smoke particle.
    /// </summary>
    private ParticleSystem smokeParticle;

    #endregion

    #region INITIALIZE
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Only entities carrying all four component types join this group, so each GetComponent on
        // them below finds its component.
        BarbecueEntity = CreateGroup(typeof(BarbecueComponent), typeof(HeaterComponent), typeof(StageToggle), typeof(Animator));
        BarbecueVFXEntity = CreateGroup(typeof(BarbecueVFXComponent), typeof(Animator));
    }
    #endregion

    #region EVENT HANDLERS
    public override void OnEnable()
    {
        base.OnEnable();

        // CombineLatest runs the selector once both groups have reported an add. It runs it again
        // whenever either group adds another entity, pairing that entity with the latest one from
        // the other group, and each run adds its own subscriptions. The bare Subscribe() at the
        // end is what starts it.
        BarbecueVFXEntity.OnAdd().CombineLatest(BarbecueEntity.OnAdd(), (BBQFVXEntity, BBQEntity) =>
        {
            var fallOilAnimator = BBQFVXEntity.GetComponent<Animator>();
            var barbecue = BBQEntity.GetComponent<BarbecueComponent>();
            // Found among the barbecue's children; its Items count feeds the oil ratio and the
            // reset below.
            var absorb = barbecue.GetComponentInChildren<AbsorbComponent>();
            var heater = BBQEntity.GetComponent<HeaterComponent>();
            var animator = BBQEntity.GetComponent<Animator>();

            smokeParticle = BBQFVXEntity.GetComponent<BarbecueVFXComponent>().SmokeParticle;
            // Unity module structs write through to the particle system, so setting shapeModule
            // inside the later lambda changes the live emitter.
            var shapeModule = smokeParticle.shape;

            Vector3 plateBox = new Vector3(0.28f, 0.4f, 0);
            Vector3 otherBox = new Vector3(0.25f, 0.35f, 0);

            float plateFireHeight = 0.29f;
            float otherFireHeight = 0.352f;

            // Sets the starting state before any heat change has been applied.
            animator.SetInteger(AnimatorParameters.BBQState, 0);

            // DistinctUntilChanged drops repeated values, and Skip(1) discards the first distinct
            // value received, so state 0 holds until a later value arrives.
            heater.HeatIntensity
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(intensity =>
            {
                // Computes intensity divided by conductivity, rounded up; for example,
                // conductivity 0.5 and intensity 1.2 give 2 × 1.2 = 2.4, which rounds up to state
                // 3, and intensity 0 gives state 0.
                var state = Mathf.CeilToInt(1 / heater.HeatConductivity * intensity);

                animator.enabled = true;
                animator.SetInteger(AnimatorParameters.BBQState, state);

                // 스트링 불일 때 흘러내리는 기름 VFX
                if (barbecue.CurrentToolType.Value == BarbecueToolType.Skewer)
                {
                    var maxState = 6f;
                    // Three items give 0.5; the result is not clamped, so nine items would give
                    // 1.5.
                    var value = absorb.Items.Count / maxState;

                    // The ratio is sent only when heat is on and items are present; otherwise it
                    // drops to 0.
                    if (intensity != 0 && absorb.Items.Count != 0)
                    {
                        fallOilAnimator.SetFloat(AnimatorParameters.FallOilRatio, value);
                    }
                    else
                    {
                        fallOilAnimator.SetFloat(AnimatorParameters.FallOilRatio, 0);
                    }
                }
            })
            .AddTo(Disposer)
            .AddTo(absorb.Disposer)
            .AddTo(heater.Disposer);
            // END

            // 불의 형태 변화
            barbecue.CurrentToolType
            .DistinctUntilChanged()
            .Subscribe(type =>
            {
                // Plate uses the mesh renderer shape; any other tool type uses the box shape. The
                // box size is assigned in both branches.
                if (type == BarbecueToolType.Plate)
                {
                    shapeModule.box = plateBox;
                    shapeModule.shapeType = ParticleSystemShapeType.MeshRenderer;
                    // Only the local z changes; x and y are copied back unchanged.
                    barbecue.FireParticlePrefab.transform.localPosition = new Vector3(barbecue.FireParticlePrefab.transform.localPosition.x, barbecue.FireParticlePrefab.transform.localPosition.y, plateFireHeight);
                }
                else
                {
                    shapeModule.box = otherBox;
                    shapeModule.shapeType = ParticleSystemShapeType.Box;
                    barbecue.FireParticlePrefab.transform.localPosition = new Vector3(barbecue.FireParticlePrefab.transform.localPosition.x, barbecue.FireParticlePrefab.transform.localPosition.y, otherFireHeight);
                }
            })
            .AddTo(Disposer)
            .AddTo(barbecue.Disposer);
            // END

            // 화로 위 고기가 삭제되었을 때 & 고기 위 오일 안 남았을 때 기름 VFX 애니메이션 조정
            absorb.Items.ObserveCountChanged()
            .Where(count => count == 0)
            .Subscribe(_ =>
            {
                // Because of the Where above, this runs only when the count becomes 0, whatever
                // the heat level.
                fallOilAnimator.SetFloat(AnimatorParameters.FallOilRatio, 0);
            })
            .AddTo(Disposer)
            .AddTo(absorb.Disposer);
            // END

            return true;
        })
        .Subscribe()
        .AddTo(Disposer);
    }
    #endregion
}
