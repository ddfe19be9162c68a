using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;

public class CameraVFXSystem : SystemBehaviour
{
    /// <summary>
    /// Kept past the subscription so Dispose can fade the mask in.
    /// </summary>
    private CameraVFXComponent MainCameraSFX;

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
                var SFXComponent = entity.GetComponent<CameraVFXComponent>();
                // Only the first camera with the VFX component receives effects.
                MainCameraSFX = SFXComponent;

                Tweener tween = null;

                EventSystem.OnEvent<CameraVFXEvent>()
                    .Subscribe(e =>
                    {
                        // Events only set the reactive value; the subscription below starts the
                        // tween.
                        SFXComponent.VFX.Value = e.VFX;
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);

                // None is the idle value, so it starts nothing; because of DistinctUntilChanged
                // the same effect can only replay after it has gone back to None.
                SFXComponent.VFX
                    .DistinctUntilChanged()
                    .Where(a => a != CameraVFX.None)
                    .Subscribe(e =>
                    {
                        if (tween != null)
                        {
                            // A new effect cuts the running one short, and its OnComplete never
                            // runs.
                            tween.Kill();
                        }
                        switch (e)
                        {
                            case CameraVFX.Shake:
                                tween = targetTransform
                                    .DOShakePosition(SFXComponent.ShakeDuration, SFXComponent.ShakeStrength);
                                break;
                            case CameraVFX.FadeIn:
                                tween = SFXComponent.CameraMask
                                    .DOFade(1, SFXComponent.FadeDuration);
                                break;
                            case CameraVFX.FadeOut:
                                tween = SFXComponent.CameraMask
                                    .DOFade(0, SFXComponent.FadeDuration);
                                break;
                            default:
                                break;
                        }
                        // Resetting to None on completion allows the same effect to be requested
                        // again.
                        tween.OnComplete(() => SFXComponent.VFX.Value = CameraVFX.None);
                    })
                    .AddTo(Disposer)
                    .AddTo(viewComponent.Disposer);
            })
            .AddTo(Disposer);
    }
    public override void Dispose()
    {
        base.Dispose();
        if (MainCameraSFX != null)
        {
            // On shutdown the mask is faded in.
            MainCameraSFX.VFX.Value = CameraVFX.FadeIn;
        }
    }
}
