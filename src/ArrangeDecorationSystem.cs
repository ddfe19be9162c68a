/*
 * Reorders decoration items among their slot transforms so they sit in ascending price order, with
 * ties broken by item level. Initialize creates the group of entities that have both a decoration
 * item and a view, and OnEnable then subscribes to additions to that group. ThrottleFrame waits
 * one frame, so a burst of additions leads to a single rearrangement. The slots are the active
 * parents of the views, read in sibling order, and item i is reparented into slot i.
 */
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using UniRx;
using UnityEngine;

public class ArrangeDecorationSystem : AlphaECS.Unity.SystemBehaviour
{
    private List<DecorationItemComponent> AfterArrange = new List<DecorationItemComponent>();
    private IGroup DecorationItemEntities;
    Transform[] BeforeArrange;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        DecorationItemEntities = CreateGroup(typeof(DecorationItemComponent), typeof(AlphaECS.Unity.ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        DecorationItemEntities
            .OnAdd()
            .ThrottleFrame(1)
            .Subscribe(_ =>
            {
                // The slots are the parents of each view's first transform. Only active ones are
                // kept, and they are ordered by sibling index, so slot 0 is the topmost one.
                BeforeArrange = DecorationItemEntities.Entities
                    .Select(e => e.GetComponent<AlphaECS.Unity.ViewComponent>().Transforms[0])
                    .Select(t => t.parent)
                    .Where(t => t.gameObject.activeSelf)
                    .OrderBy(t => t.GetSiblingIndex())
                    .ToArray();

                AfterArrange.Clear();

                // The price sort comes before GroupBy, so the groups come out cheapest first. Each
                // group is then sorted by ItemLevel. Example: (price 5, level 2), (price 3, level
                // 1) and (price 5, level 1) give the order 3/L1, 5/L1, 5/L2.
                DecorationItemEntities.Entities
                    .Select(e => e.GetComponent<DecorationItemComponent>())
                    .Where(i => i.transform.parent.gameObject.activeSelf)
                    .OrderBy(i => i.Price)
                    .GroupBy(i => i.Price)
                    .ForEachRun(g => AfterArrange.AddRange(g.ToArray().OrderBy(i => i.ItemLevel)));

                for (var i = 0; i < AfterArrange.Count; i++)
                {
                    // Item i goes into slot i, so slots follow the price order.
                    var index = i;
                    // Passing false to SetParent keeps the item's local transform, so it takes its
                    // slot's position.
                    AfterArrange[i].transform.SetParent(BeforeArrange[index], false);
                }
            })
            .AddTo(Disposer);
    }
}
