// Stand-in for AlphaECS's IGroup, Group and GroupFactory: a group holds the entities that have all
// of its component types and whose predicates all read true, kept live as components come and go
// and as the predicates' values change. OnAdd hands out the entities already in the group, then
// each one that joins; OnPreRemove fires while a leaving entity is still in Entities.
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Utilities;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Zenject;
using Predicate = System.Func<AlphaECS.IEntity, UniRx.ReactiveProperty<bool>>;

namespace AlphaECS
{
    public interface IGroup : IDisposable
    {
        UniRx.ReactiveCollection<IEntity> Entities { get; }
        IObservable<IEntity> OnAdd();
        IObservable<IEntity> OnPreRemove();
        IObservable<IEntity> OnRemove();
    }

    public class Group : IGroup
    {
        readonly Subject<IEntity> added = new Subject<IEntity>();
        readonly Subject<IEntity> preRemoved = new Subject<IEntity>();
        readonly Subject<IEntity> removed = new Subject<IEntity>();
        readonly Dictionary<IEntity, IDisposable> candidates = new Dictionary<IEntity, IDisposable>();
        Type[] types;

        public IEventSystem EventSystem { get; private set; }

        public UniRx.CompositeDisposable Disposer { get; } = new UniRx.CompositeDisposable();

        public HashSet<Type> Components { get; set; } = new HashSet<Type>();

        public List<Predicate> Predicates { get; set; } = new List<Predicate>();

        public UniRx.ReactiveCollection<IEntity> Entities { get; } = new UniRx.ReactiveCollection<IEntity>();

        [Inject]
        public virtual void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
        {
            EventSystem = eventSystem;
            types = Components.ToArray();
            Disposer.Add(eventSystem.OnEvent<EntityChangedEvent>().Subscribe(e => Check(e.Entity)));
            Disposer.Add(eventSystem.OnEvent<EntityRemovedEvent>().Subscribe(e => Leave(e.Entity)));
            foreach (var entity in poolManager.Pools.SelectMany(p => p.Entities).ToList()) Check(entity);
        }

        void Check(IEntity entity)
        {
            var matches = entity.HasComponents(types);
            if (matches == candidates.ContainsKey(entity)) return;
            if (!matches)
            {
                Leave(entity);
                return;
            }
            var watch = new CompositeDisposable();
            candidates[entity] = watch;
            var conditions = Predicates.Select(p => p(entity)).ToList();
            foreach (var condition in conditions) watch.Add(condition.Subscribe(_ => Update(entity, conditions)));
            Update(entity, conditions);
        }

        void Update(IEntity entity, List<UniRx.ReactiveProperty<bool>> conditions)
        {
            if (!candidates.ContainsKey(entity)) return;
            var isIn = conditions.All(c => c.Value);
            if (isIn == Entities.Contains(entity)) return;
            if (!isIn)
            {
                Remove(entity);
                return;
            }
            Entities.Add(entity);
            added.OnNext(entity);
        }

        void Leave(IEntity entity)
        {
            if (!candidates.Remove(entity, out var watch)) return;
            watch.Dispose();
            if (Entities.Contains(entity)) Remove(entity);
        }

        void Remove(IEntity entity)
        {
            preRemoved.OnNext(entity);
            Entities.Remove(entity);
            removed.OnNext(entity);
        }

        public IObservable<IEntity> OnAdd()
        {
            return Observable.Create<IEntity>(observer =>
            {
                foreach (var entity in Entities.ToList()) observer.OnNext(entity);
                return added.Subscribe(observer);
            });
        }

        public IObservable<IEntity> OnPreRemove()
        {
            return preRemoved;
        }

        public IObservable<IEntity> OnRemove()
        {
            return removed;
        }

        public void Dispose()
        {
            Disposer.Dispose();
            foreach (var watch in candidates.Values) watch.Dispose();
            candidates.Clear();
        }
    }

    public class GroupFactory
    {
        readonly IEventSystem eventSystem;
        readonly IPoolManager poolManager;
        readonly List<Predicate> predicates = new List<Predicate>();

        public GroupFactory(IEventSystem eventSystem, IPoolManager poolManager)
        {
            this.eventSystem = eventSystem;
            this.poolManager = poolManager;
        }

        /// <summary>A factory like this one whose groups also need the predicate.</summary>
        public GroupFactory WithPredicate(Predicate predicate)
        {
            var factory = new GroupFactory(eventSystem, poolManager);
            factory.predicates.AddRange(predicates);
            factory.predicates.Add(predicate);
            return factory;
        }

        public Group Create(params Type[] components)
        {
            var group = new Group { Components = new HashSet<Type>(components), Predicates = predicates.ToList() };
            group.Initialize(eventSystem, poolManager);
            return group;
        }
    }
}
