// Stand-in for Zenject's MonoInstaller and MonoInstaller<T>: a MonoBehaviour whose
// InstallBindings adds bindings to the container it was injected with.
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }
}
