/*
 * Turns a button into a popup toggle and spins its target on each change. For each entity with
 * UITween and StageToggle, clicking the enabled, interactable button flips the StageToggle, and
 * the parent's StageToggle turning off forces it off. Each later change of the toggle rotates the
 * target by 180 degrees when the tween type is Rotate.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupUISystem : SystemBehaviour
{
    private IGroup UITweenEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        UITweenEntities = CreateGroup(typeof(UITween), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        UITweenEntities.OnAdd()
            .Subscribe(entity =>
            {
                var inventoryTween = entity.GetComponent<UITween>();
                var stageToggle = entity.GetComponent<StageToggle>();

                // Read once at setup: an anchorMax.x of exactly 1 rotates by +180, and any other
                // value rotates by -180.
                var direction = ((RectTransform) inventoryTween.target.transform).anchorMax.x;

                inventoryTween.button
                    .OnPointerClickAsObservable()
                    .Subscribe(_ =>
                    {
                        if (inventoryTween.button.enabled &&
                            inventoryTween.button.interactable)
                        {
                            stageToggle.isOn.Value = !stageToggle.IsOn;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(inventoryTween.Disposer);

                // Only off transitions of the parent are passed on, so the parent opening leaves
                // this popup as it is.
                var parent = inventoryTween.transform.parent.GetComponent<StageToggle>();

                parent.isOn
                    .DistinctUntilChanged()
                    .Where(b => !b)
                    .Subscribe(b => { stageToggle.isOn.Value = false; })
                    .AddTo(Disposer)
                    .AddTo(inventoryTween.Disposer);

                Tweener tweener = null;
                stageToggle.isOn
                    .DistinctUntilChanged()
                    .Where(_ => inventoryTween.target != null)
                    .Skip(1)
                    .Subscribe(b =>
                    {
                        if (inventoryTween.type == UITween.InventoryTweenType.Rotate)
                        {
                            // A running tween is completed rather than just stopped, because
                            // rotation is added to the current angle: stopping at 90 degrees and
                            // adding 180 would leave the target at 270 instead of a multiple of
                            // 180.
                            if (tweener != null && tweener.IsPlaying())
                                tweener.Kill(true);

                            tweener = inventoryTween.target.transform.DOLocalRotate(
                                new Vector3(0, 0, direction == 1f ? 180 : -180),
                                0.5f,
                                RotateMode.LocalAxisAdd);
                            tweener.SetEase(Ease.OutQuad);
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(inventoryTween.Disposer);
            })
            .AddTo(Disposer);
    }
}
