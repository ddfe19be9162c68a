// Stand-in for AlphaECS.Unity's EntityBehaviour: when it wakes, its Components (all the other
// components of its GameObject when none are listed) become one entity of the default pool of the
// injected pool manager, or of ProjectContext's one where nothing injected it; the entity leaves
// the pool when the GameObject is destroyed.
using System.Linq;
using UnityEngine;
using Zenject;

namespace AlphaECS.Unity
{
    public class EntityBehaviour : MonoBehaviour
    {
        [Inject]
        public IPoolManager PoolManager { get; set; }

        public Component[] Components;

        IPool pool;

        public IEntity Entity { get; private set; }

        void Awake()
        {
            if (Components == null || Components.Length == 0) Components = GetComponents<Component>().Where(c => c != this).ToArray();
            pool = (PoolManager ?? ProjectContext.Instance.Container.Resolve<IPoolManager>()).GetPool();
            Entity = pool.CreateEntity();
            foreach (var component in Components.Where(c => c != null)) Entity.AddComponent(component);
        }

        void OnDestroy()
        {
            pool.RemoveEntity(Entity);
        }
    }
}
