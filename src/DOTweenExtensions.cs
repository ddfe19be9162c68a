/*
 * Flies entity views toward the screen position of a target transform and punches the target's
 * scale, optionally spawning particles. The target is projected back into world space at a chosen
 * camera depth. The array overload computes one shared end point from the average view position
 * and staggers each entity's start by index times interval. The single-entity overload uses the
 * target's own camera distance. Both hand off to the overload with an explicit end position, which
 * reparents the view under a temporary pivot, tweens the pivot, and cleans up after the duration
 * or when the pivot is destroyed.
 */
using UnityEngine;
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using AlphaECS;
using AlphaECS.Unity;

public static class DOTweenExtensions {
    /// <summary>
    /// Cached Camera.main, queried again whenever the cache compares equal to null, which includes
    /// a destroyed camera under Unity's null check.
    /// </summary>
    private static Camera mainCamera;
    private static Camera MainCamera {
        get {
            if (mainCamera == null) {
                mainCamera = Camera.main;
            }
            return mainCamera;
        }
    }

    public static void DOMove(this IEntity[] list, Transform targetTransform, float duration, GameObject particlesPrefab, CompositeDisposable disposer, float delay = 0f, bool isDestroy = true) {
        // Passes duration as the interval, so entity i starts after i times duration seconds.
        DOMove(list, targetTransform, duration, duration, particlesPrefab, disposer, delay, isDestroy);
    }

    public static void DOMove(this IEntity[] list, Transform targetTransform, float duration, float interval, GameObject particlesPrefab, CompositeDisposable disposer, float delay = 0f, bool isDestroy = true) {
        // Screen-space position of the target. Only its x and y are kept, because the depth is
        // replaced below.
        var worldTransformPos = MainCamera.WorldToScreenPoint(targetTransform.position);        
        // Skips entities with no view and views at or below y = 0. The query is lazy, so each
        // Count, Average and FirstOrDefault call enumerates it again.
        var transformPositions = 
            list.Where(entity => entity != null && entity.HasComponent<ViewComponent>())
            .Select(entity => {            
                return entity.GetComponent<ViewComponent>().Transforms[0].position;
            })
            .Where(pos => pos.y > 0f);
        
        // With no qualifying positions, FirstOrDefault yields Vector3.zero, so the depth becomes
        // the camera's distance from the world origin.
        Vector3 averagePosition =
            transformPositions.Count() > 1
                ? new Vector3(
                    transformPositions.Average(pos => pos.x),
                    transformPositions.Average(pos => pos.y),
                    transformPositions.Average(pos => pos.z))
                : transformPositions.FirstOrDefault();

        var posDist = Vector3.Distance(averagePosition, MainCamera.transform.position);
        // The end point lies under the target's screen position, at the average view's
        // straight-line distance from the camera.
        var targetEndPos = MainCamera.ScreenToWorldPoint(new Vector3(worldTransformPos.x, worldTransformPos.y, posDist));

        for (int i = 0; i < list.Length; i++) {
            // The start delay is the entity's index times interval: with interval 0.2, index 3
            // waits 0.6 s. Null entities are passed on and rejected by the last overload.
            var entityIndex = i;
            var entity = list[entityIndex];
            entity.DOMove(targetTransform, targetEndPos, duration, interval * entityIndex, particlesPrefab, disposer, delay, isDestroy);
        }
    }

    public static void DOMove(this IEntity entity, Transform targetTransform, float duration, float interval, GameObject particlesPrefab, CompositeDisposable disposer, float delay = 0f, bool isDestroy = true) {
        var mainCamera = Camera.main;
        var worldTransformPos = mainCamera.WorldToScreenPoint(targetTransform.position);
        // The depth here is the target's own straight-line distance from the camera, and
        // Camera.main is read directly rather than through the cache.
        var posDist = Vector3.Distance(targetTransform.position, mainCamera.transform.position);
        var targetEndPos = mainCamera.ScreenToWorldPoint(new Vector3(worldTransformPos.x, worldTransformPos.y, posDist));

        entity.DOMove(targetTransform, targetEndPos, duration, interval, particlesPrefab, disposer, delay, isDestroy);
    }

    public static void DOMove(this IEntity entity, Transform targetTransform, Vector3 targetPosition, float duration, float interval, GameObject particlesPrefab, CompositeDisposable disposer, float delay = 0f, bool isDestroy = true) {
        // Entities without a view are ignored, so nothing is scheduled and no particles spawn.
        if (entity == null || !entity.HasComponent<ViewComponent>()) {
            return;
        }

        var viewComponent = entity.GetComponent<ViewComponent>();
        var transform = viewComponent.Transforms[0];

        // Making the body kinematic stops physics from moving it while its transform is tweened.
        if (entity.HasComponent<Rigidbody>()) {
            entity.GetComponent<Rigidbody>().isKinematic = true;
        }

        // Particles spawn immediately at the view's current position, before the interval elapses,
        // and are not moved afterwards.
        GameObject particleFX = null;
        if (particlesPrefab != null) {
            particleFX = UnityEngine.Object.Instantiate(particlesPrefab);
            particleFX.transform.position = transform.position;
        }

        // Fires once after interval seconds, and only if the view's own GameObject is still
        // active.
        Observable
            .Timer(TimeSpan.FromSeconds(interval))
            .Where(_ => transform.gameObject.activeSelf)
            .Subscribe(useless => {
                // The temporary pivot is placed at the mesh bounds center when a MeshRenderer
                // exists, otherwise at the view's position. The view is reparented under the
                // pivot, and it is the pivot that gets tweened.
                var go = new GameObject(transform.name);
                if (entity.HasComponent<MeshRenderer>()) {
                    go.transform.position = entity.GetComponent<MeshRenderer>().bounds.center;
                }
                else {
                    go.transform.position = transform.position;
                }
                transform.SetParent(go.transform);

                var movementTween = go.transform.DOMove(targetPosition, duration).SetEase(Ease.InSine);
                // Punches the target's scale by 0.2 on each axis with 10 vibrations and elasticity
                // 1. Completion or kill resets the scale to one unless the target is gone.
                var scaleTween = targetTransform.DOPunchScale(0.2f*Vector3.one, duration, 10, 1);
                scaleTween.OnComplete(() => {
                    if (targetTransform == null) {
                        return;
                    }
                    targetTransform.localScale = Vector3.one;
                })
                .OnKill(() => {
                    if (targetTransform == null) {
                        return;
                    }
                    targetTransform.localScale = Vector3.one;
                });

                // Whichever comes first, the duration elapsing or the pivot being destroyed, stops
                // both tweens. Killing the scale tween with completion runs its reset callbacks.
                Observable.Merge<bool>(
                    Observable.Timer(TimeSpan.FromSeconds(duration)).Select(_ => true),
                    go.OnDestroyAsObservable().FirstOrDefault().Select(_ => true)
                )
                .Subscribe(_ => {
                    movementTween.Kill(false);
                    scaleTween.Kill(true);

                    // With isDestroy set, the pivot is destroyed after delay seconds, taking the
                    // reparented view with it, and so are the particles. Otherwise both remain in
                    // the scene.
                    if (isDestroy) {
                        UnityEngine.Object.Destroy(go, delay);
                        if(particleFX != null) {
                            UnityEngine.Object.Destroy(particleFX, delay);
                        }
                    }
                })
                .AddTo(disposer);
            })
            .AddTo(disposer)
            .AddTo(viewComponent.Disposer);
    }
}
