/*
 * Makes toggles that share a group mutually exclusive. For each added toggle with a group, turning
 * it on switches every other member of that group off through its IsOn setter, and the toggle is
 * added to the group's collection once.
 */
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using AlphaECS;
using System.Linq;
using Zenject;

public class ToggleGroupSystem : SystemBehaviour
{
    [Inject]
    public StageToggleEntities ToggleEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ToggleEntities.OnAdd().Subscribe(entity =>
        {
            var toggle = entity.GetComponent<StageToggle>();

            if (toggle.group != null)
            {
                // DistinctUntilChanged keeps repeated true values from clearing the group again;
                // false values do nothing.
                toggle.isOn.DistinctUntilChanged()
                                   .Subscribe(b =>
                                   {
                                       if (b)
                                       {
                                           foreach (var t in toggle.group.collection)
                                           {
                                               if (t != toggle)
                                               {
                                                   t.IsOn = false;
                                               }
                                           }
                                       }
                                   }).AddTo(Disposer).AddTo(toggle.group.Disposer).AddTo(toggle.Disposer);

                // The Contains check keeps a toggle from being listed twice if it is added again.
                if (!toggle.group.collection.Contains(toggle))
                {
                    toggle.group.collection.Add(toggle);
                }
            }
        }).AddTo(Disposer);
    }
}
