// Stand-in for AlphaECS.Unity's PrefabFactory: copies a prefab through the DiContainer, so the
// copy's MonoBehaviours are injected before they wake.
using UnityEngine;
using Zenject;

namespace AlphaECS.Unity.Factories
{
    public class PrefabFactory
    {
        readonly DiContainer container;

        public PrefabFactory(DiContainer container)
        {
            this.container = container;
        }

        public GameObject Instantiate(GameObject prefab, Transform parent = null, bool worldPositionStays = false)
        {
            return container.InstantiatePrefab(prefab, parent, worldPositionStays);
        }
    }
}
