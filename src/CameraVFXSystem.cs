/*
 * Plays camera effects on the first camera entity that has a view, a camera and a
 * CameraVFXComponent. Each CameraVFXEvent writes its effect into the component's VFX property, and
 * a subscription on that property starts the matching tween. The tween is either a position shake
 * of the view's first transform or a fade of the camera mask to 1 or 0. When the tween completes,
 * VFX is reset to None, so DistinctUntilChanged lets the same effect run again.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;

public class CameraVFXSystem : SystemBehaviour
{
    /// <summary>
    /// Stored so Dispose can still reach the camera's effect component.
    /// </summary>
    private CameraVFXComponent MainCameraVFX;

    private IGroup Cameras;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        Cameras = CreateGroup(
            typeof(ViewComponent),
            typeof(Camera),
            typeof(CameraVFXComponent)
        );
    }
    public override void OnEnable()
    {
        base.OnEnable();
        Cameras.OnAdd()
            .First()
            .Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var targetTransform = viewComponent.Transforms[0];
                var vfxComponent = entity.GetComponent<CameraVFXComponent>();
                MainCameraVFX = vfxComponent;

                // Shared by all effects, so a new effect kills the tween still playing.
                Tweener tween = null;

                EventSystem.OnEvent<CameraVFXEvent>()
                    .Subscribe(e =>
                    {
                        vfxComponent.VFX.Value = e.VFX;
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);

                // None is filtered out, so resetting VFX to None after a tween starts nothing.
                vfxComponent.VFX
                    .DistinctUntilChanged()
                    .Where(a => a != CameraVFX.None)
                    .Subscribe(e =>
                    {
                        if (tween != null)
                        {
                            tween.Kill();
                        }
                        switch (e)
                        {
                            case CameraVFX.Shake:
                                tween = targetTransform
                                    .DOShakePosition(vfxComponent.ShakeDuration, vfxComponent.ShakeStrength);
                                break;
                            case CameraVFX.FadeIn:
                                tween = vfxComponent.CameraMask
                                    .DOFade(1, vfxComponent.FadeDuration);
                                break;
                            case CameraVFX.FadeOut:
                                tween = vfxComponent.CameraMask
                                    .DOFade(0, vfxComponent.FadeDuration);
                                break;
                            default:
                                break;
                        }
                        tween.OnComplete(() => vfxComponent.VFX.Value = CameraVFX.None);
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);
            })
            .AddTo(Disposer);
    }
    public override void Dispose()
    {
        base.Dispose();
        if (MainCameraVFX != null)
        {
            // After the base disposal, requests FadeIn on the effect component recorded in
            // OnEnable, if one was recorded.
            MainCameraVFX.VFX.Value = CameraVFX.FadeIn;
        }
    }
}
