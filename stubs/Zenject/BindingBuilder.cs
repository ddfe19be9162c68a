// Stand-in for Zenject's fluent binding statements (Bind<T>().To<C>().AsSingle(), ToSelf,
// FromInstance, AsTransient): each call narrows one binding kept by its DiContainer.
using System;

namespace Zenject
{
    public class BindingBuilder
    {
        internal Type ConcreteType;
        internal object Instance;
        internal bool HasInstance;
        internal bool Single;

        internal BindingBuilder(Type contractType)
        {
            ConcreteType = contractType;
        }

        public BindingBuilder To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public BindingBuilder To(Type concreteType)
        {
            ConcreteType = concreteType;
            return this;
        }

        public BindingBuilder ToSelf()
        {
            return this;
        }

        public BindingBuilder FromInstance(object instance)
        {
            Instance = instance;
            HasInstance = true;
            ConcreteType = instance.GetType();
            return this;
        }

        public BindingBuilder AsSingle()
        {
            Single = true;
            return this;
        }

        public BindingBuilder AsTransient()
        {
            Single = false;
            return this;
        }
    }
}
