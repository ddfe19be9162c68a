// Stand-in for Zenject's DiContainer: bindings of contract types to a concrete type or an
// instance, single or transient; Resolve; Inject of [Inject] fields, properties and methods
// (private and inherited ones too, a method's parameters resolved); Instantiate and
// InstantiatePrefab inject what they create, a prefab's copy before it wakes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly Dictionary<Type, BindingBuilder> bindings = new Dictionary<Type, BindingBuilder>();
        readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();

        public DiContainer()
        {
            BindInstance(this);
        }

        public BindingBuilder Bind<TContract>()
        {
            return Bind(typeof(TContract));
        }

        public BindingBuilder Bind(Type contractType)
        {
            return bindings[contractType] = new BindingBuilder(contractType);
        }

        public BindingBuilder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            return TryResolve(contractType) ?? throw new InvalidOperationException("Unable to resolve " + contractType);
        }

        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)TryResolve(typeof(TContract));
        }

        public object TryResolve(Type contractType)
        {
            if (!bindings.TryGetValue(contractType, out var binding)) return null;
            if (binding.HasInstance) return binding.Instance;
            if (!binding.Single) return Instantiate(binding.ConcreteType);
            if (singles.TryGetValue(binding.ConcreteType, out var single)) return single;
            // Kept before its injection, so members that ask for it back get this one.
            single = singles[binding.ConcreteType] = Construct(binding.ConcreteType);
            Inject(single);
            return single;
        }

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T));
        }

        public object Instantiate(Type concreteType)
        {
            var instance = Construct(concreteType);
            Inject(instance);
            return instance;
        }

        object Construct(Type concreteType)
        {
            var constructor = concreteType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => ResolveMember(p.ParameterType, p)).ToArray());
        }

        object ResolveMember(Type type, ICustomAttributeProvider member)
        {
            return member.IsDefined(typeof(InjectOptionalAttribute), true) ? TryResolve(type) : Resolve(type);
        }

        /// <summary>Fields and properties first, then methods, each from the base class down.</summary>
        public void Inject(object injectable)
        {
            var types = new List<Type>();
            for (var type = injectable.GetType(); type != null; type = type.BaseType) types.Insert(0, type);

            foreach (var type in types)
            {
                foreach (var field in type.GetFields(Declared).Where(f => f.IsDefined(typeof(InjectAttribute), false)))
                    field.SetValue(injectable, ResolveMember(field.FieldType, field));
                foreach (var property in type.GetProperties(Declared).Where(p => p.IsDefined(typeof(InjectAttribute), false)))
                    property.SetValue(injectable, ResolveMember(property.PropertyType, property));
            }

            // An overridden method is called once, through its base definition, so it runs as overridden.
            var called = new HashSet<MethodInfo>();
            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(Declared))
                {
                    if (method.IsDefined(typeof(InjectAttribute), true) && called.Add(method.GetBaseDefinition()))
                        method.Invoke(injectable, method.GetParameters().Select(p => ResolveMember(p.ParameterType, p)).ToArray());
                }
            }
        }

        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true)) Inject(behaviour);
        }

        /// <summary>
        /// The copy is made under an inactive holder, so its MonoBehaviours are injected before
        /// they wake; it wakes when it is moved under its parent.
        /// </summary>
        public GameObject InstantiatePrefab(GameObject prefab, Transform parent, bool worldPositionStays = false)
        {
            var holder = new GameObject("Zenject prefab holder");
            holder.SetActive(false);
            var copy = UnityEngine.Object.Instantiate(prefab, holder.transform, worldPositionStays);
            InjectGameObject(copy);
            copy.transform.SetParent(parent, worldPositionStays);
            UnityEngine.Object.DestroyImmediate(holder);
            return copy;
        }
    }
}
