/*
 * Deactivates the GameObject of each PlatformDependentComponent whose ActivePlatforms does not
 * contain the running platform. The check happens once, when the entity joins the group, and
 * nothing here reactivates the object.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class PlatformDependentSystem : SystemBehaviour
{
    private IGroup platformActivatables;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        platformActivatables = CreateGroup(typeof(PlatformDependentComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        platformActivatables
            .OnAdd()
            .Subscribe((entity) =>
            {
                var component = entity.GetComponent<PlatformDependentComponent>();

                // Application.platform is compared as-is, so editor and player platforms count as
                // different entries.
                if (!component.ActivePlatforms.Contains(Application.platform))
                {
                    component.gameObject.SetActive(false);
                }
            })
            .AddTo(Disposer);
    }
}
