/*
 * Destroys this system's GameObject in non-debug builds, then asks Unity to unload assets that are
 * no longer referenced.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;

public class CUDLRSystem : SystemBehaviour
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        if (!Debug.isDebugBuild)
        {
            Destroy(gameObject);
            Resources.UnloadUnusedAssets();
        }
    }
}
