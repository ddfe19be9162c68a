// Stand-in for AlphaECS's IEntity and Entity: an id and a list of components (the game's
// ComponentBehaviours and Unity components alike), matched by type or base type; each change is
// told to the groups through the event system. Serialize/Deserialize carry the MonoBehaviour
// components' fields as Unity's JsonUtility writes them.
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Utilities;
using Newtonsoft.Json;
using UnityEngine;

namespace AlphaECS
{
    public interface IEntity
    {
        int Id { get; }
        IEnumerable<object> Components { get; }
        void AddComponent(object component);
        void RemoveComponent(object component);
        void RemoveComponent<T>();
        T GetComponent<T>();
        bool HasComponent<T>();
        bool HasComponents(params Type[] types);
        string Serialize(Type[] includedTypes = null, Type[] ignoredTypes = null);
        void Deserialize(string data, Type[] includedTypes = null, Type[] ignoredTypes = null, bool addMissing = false);
    }

    public class Entity : IEntity
    {
        readonly List<object> components = new List<object>();
        readonly IEventSystem eventSystem;

        public Entity(int id, IEventSystem eventSystem)
        {
            Id = id;
            this.eventSystem = eventSystem;
        }

        public int Id { get; }

        public IEnumerable<object> Components => components;

        public void AddComponent(object component)
        {
            components.Add(component);
            eventSystem.Publish(new EntityChangedEvent { Entity = this });
        }

        public void RemoveComponent(object component)
        {
            if (components.Remove(component)) eventSystem.Publish(new EntityChangedEvent { Entity = this });
        }

        public void RemoveComponent<T>()
        {
            RemoveComponent(GetComponent<T>());
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool HasComponent<T>()
        {
            return components.OfType<T>().Any();
        }

        public bool HasComponents(params Type[] types)
        {
            return types.All(type => components.Any(type.IsInstanceOfType));
        }

        static bool Selected(Type type, Type[] includedTypes, Type[] ignoredTypes)
        {
            return typeof(MonoBehaviour).IsAssignableFrom(type)
                && (includedTypes == null || includedTypes.Any(t => t.IsAssignableFrom(type)))
                && (ignoredTypes == null || !ignoredTypes.Any(t => t.IsAssignableFrom(type)));
        }

        /// <summary>A JSON list of [type name, JsonUtility data] pairs, one for each selected component.</summary>
        public string Serialize(Type[] includedTypes = null, Type[] ignoredTypes = null)
        {
            return JsonConvert.SerializeObject(components
                .Where(c => Selected(c.GetType(), includedTypes, ignoredTypes))
                .Select(c => new[] { c.GetType().AssemblyQualifiedName, JsonUtility.ToJson(c) }));
        }

        /// <summary>
        /// Overwrites each selected component with the data of its type, in order; with addMissing,
        /// a component that the entity lacks is added to its GameObject first.
        /// </summary>
        public void Deserialize(string data, Type[] includedTypes = null, Type[] ignoredTypes = null, bool addMissing = false)
        {
            var unused = components.ToList();
            foreach (var pair in JsonConvert.DeserializeObject<string[][]>(data))
            {
                var type = Type.GetType(pair[0]);
                if (type == null || !Selected(type, includedTypes, ignoredTypes)) continue;
                var component = unused.FirstOrDefault(c => c.GetType() == type);
                if (component == null && addMissing)
                    AddComponent(component = components.OfType<Component>().First().gameObject.AddComponent(type));
                if (component == null) continue;
                unused.Remove(component);
                JsonUtility.FromJsonOverwrite(pair[1], component);
            }
        }
    }
}
