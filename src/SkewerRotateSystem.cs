/*
 * Once a barbecue entity and a skewer entity have both been added, pointer events on the skewer's
 * rocker turn the skewer's first child. Each absorbed item turns with it about the same line.
 * Pressing stops auto-rotation by clearing a per-pairing CompositeDisposable. Dragging turns the
 * skewer by the vertical drag direction and publishes a rotate event. Releasing, or the frame
 * after setup, starts a per-frame rotation that runs while the skewer object is active and the
 * barbecue is open.
 */
using System.Linq;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;

// 스트링을 바베큐에 세팅한 뒤 드래그를 이용해 굴리는 시스템입니다.
public class SkewerRotateSystem : SystemBehaviour
{
    #region PRIVATE PROPERTIES

    private IGroup BarbecueStoveEntity { get; set; }
    private IGroup BarbecueSkewerEntities { get; set; }

    /// <summary>
    /// Degrees per drag event.
    /// </summary>
    private const float RotateSpeed = 10f;
    /// <summary>
    /// Degrees per frame, with no deltaTime scaling, so the spin speed follows the frame rate.
    /// </summary>
    private const float AutoRotateSpeed = 1f;
    #endregion

    #region INITIALIZE
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        BarbecueStoveEntity = CreateGroup(typeof(BarbecueComponent));
        BarbecueSkewerEntities = CreateGroup(typeof(SkewerRotateComponent));
    }
    #endregion

    #region EVENT HANDLERS
    public override void OnEnable()
    {
        base.OnEnable();

        // Like CombineLatest elsewhere, this repeats the setup for each later add in either group;
        // the trailing Subscribe() activates it.
        BarbecueStoveEntity.OnAdd().CombineLatest(BarbecueSkewerEntities.OnAdd(), (barbecueStove, barbecueSkewer) =>
        {
            var barbecueComponent = barbecueStove.GetComponent<BarbecueComponent>();
            var skewerRotateComponent = barbecueSkewer.GetComponent<SkewerRotateComponent>();
            var absorb = barbecueComponent.GetComponentInChildren<AbsorbComponent>();
            // GetChild(0) throws if the rocker object has no children.
            var skewer = skewerRotateComponent.transform.GetChild(0);
            // Captured once. Turning about its own forward line leaves the skewer's forward
            // unchanged, so the axis stays valid as long as nothing else turns the skewer.
            var axis = -1f * skewer.forward;
            // Holds only the auto-rotation loops. Clear disposes them and leaves the container
            // usable for the next loop.
            var autoRotateDisposer = new CompositeDisposable();

            // 누르면 자동 회전 중지
            skewerRotateComponent.SkewerRocker.OnPointerDownAsObservable()
            .Subscribe(_ =>
            {
                // Stops every auto-rotation loop started so far for this pairing.
                autoRotateDisposer.Clear();
            })
            .AddTo(Disposer)
            .AddTo(absorb.Disposer)
            .AddTo(skewerRotateComponent.Disposer)
            .AddTo(barbecueComponent.Disposer);

            // 드래그로 스트링과 고기 회전
            skewerRotateComponent.SkewerRocker.OnDragAsObservable()
            .Subscribe(eventData =>
            {
                // Normalizing removes drag distance, so each event turns at most 10 degrees; for
                // example, a delta of (3, 4) normalizes to a y of 0.8, giving 8 degrees.
                var angle = eventData.delta.normalized.y * RotateSpeed;
                skewer.Rotate(axis * angle, Space.World);
                foreach (var item in absorb.Items)
                {
                    // The pivot is the point on the skewer's line nearest the item; for example,
                    // an offset of (0, 1, 2) with forward (0, 0, 1) gives a pivot at
                    // skewer.position + (0, 0, 2).
                    item.transform.RotateAround(skewer.position + Vector3.Project(item.transform.position - skewer.position, skewer.forward), axis, angle);
                }
                // Published on every drag event, even when the angle is 0.
                EventSystem.Publish(new BBQSkewerRotateEvent());
            })
            .AddTo(Disposer)
            .AddTo(absorb.Disposer)
            .AddTo(skewerRotateComponent.Disposer)
            .AddTo(barbecueComponent.Disposer);

            // 손을 떼거나 시작 후 다음 프레임부터 자동 회전
            skewerRotateComponent.SkewerRocker.OnPointerUpAsObservable().Select(_ => true)
            .Merge(Observable.NextFrame().Select(_ => true))
            .Subscribe(_ =>
            {
                // Each emission starts a separate loop. The Where pauses rotation without ending
                // the loop, and only clearing autoRotateDisposer or the other disposers ends it.
                Observable.EveryUpdate()
                .Where(frame => skewerRotateComponent.gameObject.activeSelf && barbecueComponent.IsOpen.Value)
                .Subscribe(frame =>
                {
                    // Uses the same axis and pivot rule as the drag handler, turning
                    // AutoRotateSpeed degrees per frame.
                    skewer.Rotate(axis * AutoRotateSpeed, Space.World);
                    foreach (var item in absorb.Items)
                    {
                        item.transform.RotateAround(skewer.position + Vector3.Project(item.transform.position - skewer.position, skewer.forward), axis, AutoRotateSpeed);
                    }
                })
                .AddTo(autoRotateDisposer)
                .AddTo(Disposer)
                .AddTo(absorb.Disposer)
                .AddTo(skewerRotateComponent.Disposer)
                .AddTo(barbecueComponent.Disposer);
            })
            .AddTo(Disposer)
            .AddTo(absorb.Disposer)
            .AddTo(skewerRotateComponent.Disposer)
            .AddTo(barbecueComponent.Disposer);

            return true;
        })
        .Subscribe()
        .AddTo(Disposer);
    }
    #endregion
}
