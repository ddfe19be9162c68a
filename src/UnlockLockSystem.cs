/*
 * Keeps each unlockable item's animator and drag state in line with its saved preference. For each
 * DataProxyComponent entity with a non-null Preference, every distinct HasUnlocked value sets the
 * animator's HasUnlocked bool and the drag component's Activate flag. The latest value is kept in
 * a local, so re-enabling the proxy's object can re-apply it to the animator.
 */
using AlphaECS;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class UnlockLockSystem : AlphaECS.Unity.SystemBehaviour
{
    private IGroup unlockableItems;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        unlockableItems = CreateGroup(typeof(DataProxyComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        unlockableItems
            .OnAdd()
            .Where(ui => ui.GetComponent<DataProxyComponent>().Preference != null)
            .Subscribe(ui =>
            {
                var dataProxy = ui.GetComponent<DataProxyComponent>();
                // The Animator and DragComponent are looked up on the proxy's own object, and
                // either may be null. Each use below checks for that.
                var animator = dataProxy.GetComponent<Animator>();
                var dragComponent = dataProxy.GetComponent<DragComponent>();
                var hasUnlocked = false;
                dataProxy.Preference.HasUnlocked
                    .DistinctUntilChanged()
                    .Subscribe(hu =>
                    {
                        hasUnlocked = hu;
                        // The animator is written only while its object is active in the hierarchy
                        // and has the parameter. An update that arrives while the object is
                        // inactive is stored in hasUnlocked and skipped here.
                        if (animator != null &&
                            animator.gameObject.activeInHierarchy 
                            && animator.HasParameter(AnimatorParameters.HasUnlocked))
                        {
                            animator.SetBool(AnimatorParameters.HasUnlocked, hasUnlocked);
                        }

                        if (dragComponent != null)
                        {
                            dragComponent.Activate.Value = hasUnlocked;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(dataProxy.Disposer);
                
                // Each time the proxy is enabled, the stored hasUnlocked is pushed to the animator
                // again, covering updates skipped while it was inactive.
                dataProxy
                    .OnEnableAsObservable()
                    .Subscribe(_ =>
                    {
                        if (animator == null)
                        {
                            return;
                        }
                        
                        if (animator.gameObject.activeInHierarchy)
                        {
                            animator.SetBool(AnimatorParameters.HasUnlocked, hasUnlocked);
                        }
                    })
                    .AddTo(dataProxy.Disposer)
                    .AddTo(Disposer);
            })
            .AddTo(Disposer);
    }
}
