/*
 * Fits UI panels to the device aspect ratio once an entity with PanelAdaptionComponent and
 * ViewComponent joins the group. For one aspect ratio the panel is inset horizontally and its
 * Animator is turned on. For every other ratio the panel stretches to its anchors and the Animator
 * is turned off.
 */
using System;
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;

public class PanelAdaptionSystem : SystemBehaviour
{
    IGroup PanelAdaptionEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        PanelAdaptionEntities = CreateGroup(typeof(PanelAdaptionComponent), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Handling waits one frame after the add. The first view transform must be a
        // RectTransform, or the entity is left unchanged.
        PanelAdaptionEntities.OnAdd().DelayFrame(1).Subscribe(entity =>
        {
            var panelAdaptionComp = entity.GetComponent<PanelAdaptionComponent>();
            var viewComp = entity.GetComponent<ViewComponent>();

            RectTransform rectTransform = viewComp.Transforms[0] as RectTransform;
            if (rectTransform != null)
            {
                if(Devices.AspectRatio == AspectRatio.Res5Digit)
                {
                    // Insets the panel 156 units from both the left and right edges; the else
                    // branch zeroes both offsets so the rect fills its anchors.
                    rectTransform.offsetMin = new Vector2(156, 0);
                    rectTransform.offsetMax = new Vector2(-156, 0);
                    if(entity.HasComponent<Animator>())
                    {
                        entity.GetComponent<Animator>().enabled = true;
                    }
                }
                else
                {
                    rectTransform.offsetMin = Vector2.zero;
                    rectTransform.offsetMax = Vector2.zero;
                    if (entity.HasComponent<Animator>())
                    {
                        entity.GetComponent<Animator>().enabled = false;
                    }
                }
            }
        }).AddTo(Disposer);
    }
}
