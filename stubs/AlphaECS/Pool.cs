// Stand-in for AlphaECS's IPool/Pool and IPoolManager/PoolManager: named pools of entities, the
// default one under a null name; a pool tells the groups through the event system when an
// entity leaves it.
using System.Collections.Generic;
using AlphaECS.Utilities;

namespace AlphaECS
{
    public interface IPool
    {
        string Name { get; }
        IEnumerable<IEntity> Entities { get; }
        IEntity CreateEntity();
        void RemoveEntity(IEntity entity);
    }

    public interface IPoolManager
    {
        IEnumerable<IPool> Pools { get; }
        IPool GetPool(string name = null);
    }

    public class Pool : IPool
    {
        readonly List<IEntity> entities = new List<IEntity>();
        readonly IEventSystem eventSystem;
        int lastId;

        public Pool(string name, IEventSystem eventSystem)
        {
            Name = name;
            this.eventSystem = eventSystem;
        }

        public string Name { get; }

        public IEnumerable<IEntity> Entities => entities;

        public IEntity CreateEntity()
        {
            var entity = new Entity(++lastId, eventSystem);
            entities.Add(entity);
            return entity;
        }

        public void RemoveEntity(IEntity entity)
        {
            if (entities.Remove(entity)) eventSystem.Publish(new EntityRemovedEvent { Entity = entity });
        }
    }

    public class PoolManager : IPoolManager
    {
        readonly Dictionary<string, IPool> pools = new Dictionary<string, IPool>();
        readonly IEventSystem eventSystem;

        public PoolManager(IEventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public IEnumerable<IPool> Pools => pools.Values;

        public IPool GetPool(string name = null)
        {
            name = name ?? string.Empty;
            if (!pools.TryGetValue(name, out var pool)) pools[name] = pool = new Pool(name, eventSystem);
            return pool;
        }
    }
}

namespace AlphaECS.Utilities
{
    // What the pools and entities tell the groups through the event system.
    internal class EntityChangedEvent
    {
        public IEntity Entity;
    }

    internal class EntityRemovedEvent
    {
        public IEntity Entity;
    }
}
