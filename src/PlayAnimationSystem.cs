/*
 * Keeps animators in step with a set of toggles. For each AnimatorToggleComponent it merges the
 * toggles' on states, inverting those marked Opposite, and writes the result to IsOn on each
 * active animator, also setting IsNotified. A combined value is computed when the component is
 * enabled, and each later toggle change is applied one frame late.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class PlayAnimationSystem : SystemBehaviour
{
    private IGroup AnimatorToggleEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        AnimatorToggleEntities = CreateGroup(typeof(AnimatorToggleComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        AnimatorToggleEntities.OnAdd()
            .Subscribe(entity =>
            {
                var animatorToggleComponent = entity.GetComponent<AnimatorToggleComponent>();
                System.IObservable<bool> onAnyOn = null;
                // Null toggles are skipped, and each toggle's stream ends once its Toggle compares
                // equal to null, which for a destroyed Unity object shows up when its next value
                // is checked.
                foreach (var option in animatorToggleComponent.Options)
                {
                    if (option.Toggle == null) continue;

                    if (option.Opposite)
                    {
                        onAnyOn = onAnyOn != null
                            ? onAnyOn.Merge(option.Toggle.isOn.Select(b => !b)
                                .TakeWhile(_ => option.Toggle != null))
                            : option.Toggle.isOn.Select(b => !b)
                                .TakeWhile(_ => option.Toggle != null);
                    }
                    else
                    {
                        onAnyOn = onAnyOn != null
                            ? onAnyOn.Merge(option.Toggle.isOn.TakeWhile(_ => option.Toggle != null))
                            : option.Toggle.isOn.TakeWhile(_ => option.Toggle != null);
                    }
                }

                // On enable, the result is true only when every non-null option matches, for
                // example a normal option on and an Opposite option off. A later change of any
                // single toggle writes just that toggle's value, so turning an Opposite option on
                // writes false.
                animatorToggleComponent.OnEnableAsObservable()
                    .Select(_ => animatorToggleComponent.Options.Where(op => op.Toggle != null).All(op => op.Toggle.IsOn != op.Opposite))
                    .Merge(onAnyOn.DelayFrame(1))
                    .Subscribe(b =>
                    {
                        foreach (var animator in animatorToggleComponent.Animators)
                        {
                            // Inactive or disabled animators are skipped and are only updated by a
                            // later emission.
                            if (animator.gameObject.activeInHierarchy && animator.isActiveAndEnabled)
                            {
                                animator.SetBool(AnimatorParameters.IsNotified, true);
                                animator.SetBool(AnimatorParameters.IsOn, b);
                            }
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(animatorToggleComponent.Disposer);
            })
            .AddTo(Disposer);
    }
}
