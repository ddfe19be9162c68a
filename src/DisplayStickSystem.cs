/*
 * Hides a stick group's bottle once all of its sticks are inactive and shows it again when a stick
 * is re-enabled. Each stick gets its own disable and enable watchers, disposed with the system or
 * the group.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using System.Linq;
using UniRx;
using UniRx.Triggers;

public class DisplayStickSystem : SystemBehaviour
{
    IGroup StickGroupEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        StickGroupEntities = CreateGroup(typeof(StickDecorationGroup));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StickGroupEntities.OnAdd()
                          .Subscribe(entity =>
                          {
                              var group = entity.GetComponent<StickDecorationGroup>();
                              foreach (var item in group.Stick)
                              {
                                  // Unity treats a destroyed stick as equal to null, so TakeWhile
                                  // completes the watcher at its next event after destruction.
                                  item.OnDisableAsObservable()
                                      .TakeWhile(_ => item != null)
                                      .Where(_ => group.Stick.All(i => !i.gameObject.activeSelf))
                                      .Subscribe(a => group.Bottle.SetActive(false))
                                      .AddTo(Disposer).AddTo(group.Disposer);

                                  item.OnEnableAsObservable()
                                      .TakeWhile(_ => item != null)
                                      .Where(_ => !group.Bottle.activeSelf)
                                      .Subscribe(a => group.Bottle.SetActive(true))
                                      .AddTo(Disposer).AddTo(group.Disposer);
                              }
                          })
                          .AddTo(Disposer);
    }
}
