// Stand-in for AlphaECS.Unity's SystemBehaviour: a MonoBehaviour system, initialized through
// injection with the event system, pool manager and group factory. Its Disposer is cleared when it
// is disabled and disposed with the groups it created when it is destroyed.
using System;
using System.Collections.Generic;
using AlphaECS.Unity.Factories;
using UnityEngine;
using Zenject;

namespace AlphaECS.Unity
{
    public class SystemBehaviour : MonoBehaviour, ISystem, IDisposable
    {
        readonly List<Group> groups = new List<Group>();

        public IEventSystem EventSystem { get; set; }

        public IPoolManager PoolManager { get; set; }

        public GroupFactory GroupFactory { get; set; }

        [Inject]
        public PrefabFactory PrefabFactory { get; set; }

        public UniRx.CompositeDisposable Disposer { get; private set; } = new UniRx.CompositeDisposable();

        [Inject]
        public virtual void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
        {
            EventSystem = eventSystem;
            PoolManager = poolManager;
            GroupFactory = groupFactory;
        }

        public Group CreateGroup(params Type[] components)
        {
            var group = GroupFactory.Create(components);
            groups.Add(group);
            return group;
        }

        public virtual void OnEnable()
        {
        }

        public virtual void OnDisable()
        {
            Disposer.Clear();
        }

        public virtual void OnDestroy()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            Disposer.Dispose();
            foreach (var group in groups) group.Dispose();
        }
    }
}
