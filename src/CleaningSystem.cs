/*
 * Switches the camera between the table and the cleaning area, and publishes CleaningEvent when
 * cleaning starts or ends. Once the first bucket, the first camera, and the first table and
 * cleaning camera targets have all appeared, the combined callback sets up three subscriptions. A
 * customer's Pay animation exit starts cleaning if dirt remains and nobody is seated. The bucket
 * going inactive with no dirt left returns the camera to the table. CoinsCollectedEvent delays
 * that return until the coin tween would have finished. The flag and timer captured in the
 * callback are shared by these subscriptions.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class CleaningSystem : SystemBehaviour
{
    [Inject] private DirtyObjects DirtyObjects;
    [Inject] private SeatedCustomers SeatedCustomers;
    [Inject] public StageToggleEntities StageToggleEntities { get; set; }
    [Inject] public CameraEntities Cameras { get; set; }

    private IGroup characters;
    private IGroup buckets;
    private IGroup cameraTargets;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        characters = CreateGroup(typeof(CharacterComponent), typeof(CustomerComponent), typeof(ViewComponent));
        buckets = CreateGroup(typeof(BucketComponent));
        cameraTargets = CreateGroup(typeof(CameraTarget), typeof(InteractableComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Each source yields a single entity, so CombineLatest fires once, after all four have
        // arrived, and the wiring inside runs once.
        var firstBucket = buckets.OnAdd().FirstOrDefault();
        var firstCamera = Cameras.OnAdd().FirstOrDefault();
        // Both targets come from the same group and are told apart only by their CameraTarget type
        // tag.
        var firstCleanTarget = cameraTargets.OnAdd().Where(entity => entity.GetComponent<CameraTarget>().Type == CameraTargetTag.Cleaning).FirstOrDefault();
        var firstTableTarget = cameraTargets.OnAdd().Where(entity => entity.GetComponent<CameraTarget>().Type == CameraTargetTag.Table).FirstOrDefault();
        firstBucket.CombineLatest(firstCamera, firstTableTarget, firstCleanTarget, (bucketEntity, cameraEntity, tableTargetEntity, cleaningTargetEntity) =>
        {
            var bucket = bucketEntity.GetComponent<BucketComponent>();
            var cameraComponent = cameraEntity.GetComponent<CameraComponent>();
            var tableTarget = tableTargetEntity.GetComponent<CameraTarget>();
            var cleanTarget = cleaningTargetEntity.GetComponent<CameraTarget>();

            // Set by the coin subscription and read by the bucket subscription to decide whether
            // to wait before returning to the table.
            var isCollectingCoins = false;
            IDisposable collectionTimer = null;

            // Skip(1) drops the value the reactive property replays on subscribe, so only later
            // changes count. The camera returns only when the bucket turns inactive and
            // DirtyObjects is empty.
            bucket.IsActive.Skip(1)
                .Where(isActive => !isActive && cameraComponent != null && DirtyObjects.Entities.Count == 0)
                .Subscribe(b =>
                {
                    if (isCollectingCoins)
                    {
                        // While coins are still flying, this polls every frame and acts on the
                        // first frame the flag clears, so the camera does not leave before the
                        // coin animation ends.
                        Observable.EveryUpdate().Where(_ => !isCollectingCoins).Take(1).Subscribe(_ =>
                        {
                            cameraComponent.CameraTarget.Value = tableTarget;
                            // True is sent on the return to the table; the Pay handler below sends
                            // false when cleaning starts.
                            EventSystem.Publish(new CleaningEvent(true));
                        }).AddTo(Disposer).AddTo(bucket.Disposer);
                    }
                    else
                    {
                        cameraComponent.CameraTarget.Value = tableTarget;
                        EventSystem.Publish(new CleaningEvent(true));
                    }
                }).AddTo(Disposer).AddTo(bucket.Disposer);

            EventSystem.OnEvent<CoinsCollectedEvent>().Subscribe(e =>
            {
                isCollectingCoins = true;
                // A new collection restarts the timer rather than stacking timers, so the flag
                // clears only after the latest batch.
                collectionTimer?.Dispose();
                // The last coin starts (Amount - 1) intervals after the first and then tweens for
                // TweenDuration. For example, duration 0.5, 5 coins and interval 0.1 give 0.5 + 4
                // × 0.1 = 0.9 seconds.
                var duration = e.TweenDuration + (e.Amount - 1) * e.TweenInterval;
                collectionTimer = Observable.Timer(TimeSpan.FromSeconds(duration)).Subscribe(_ => { isCollectingCoins = false; }).AddTo(Disposer).AddTo(bucket.Disposer);
            }).AddTo(Disposer).AddTo(bucket.Disposer);

            characters.OnAdd().Subscribe(entity =>
            {
                var character = entity.GetComponent<CharacterComponent>();
                var animator = entity.GetComponent<Animator>();
                var view = entity.GetComponent<ViewComponent>();

                // Only the Exit of this character's own Pay state counts. ObserveOnMainThread
                // keeps the Unity calls below on the main thread, and the subscription is also
                // disposed with the view or the animator.
                EventSystem.OnEvent<AnimatorStateEvent>().Where(evt => evt.Animator == animator && evt.State == AnimatorState.Exit && evt.PathHash == CharacterStates.Pay).ObserveOnMainThread()
                    .Subscribe(_ =>
                    {
                        // Cleaning starts only once no customer is seated and at least one dirty
                        // object remains.
                        if (DirtyObjects.Entities.Count > 0 && SeatedCustomers.Entities.Count <= 0)
                        {
                            cameraComponent.CameraTarget.Value = cleanTarget;
                            bucket.IsActive.Value = true;
                            EventSystem.Publish(new CleaningEvent(false));
                        }
                    }).AddTo(Disposer).AddTo(view.Disposer).AddTo(animator);
            }).AddTo(Disposer);

            // The returned value is ignored; the selector exists only to run this wiring once the
            // four entities are known.
            return true;
        }).Subscribe().AddTo(Disposer);
    }
}
