// Stand-in for AlphaECS.Unity's ComponentBehaviour: a MonoBehaviour part of an entity, with a
// Disposer that is disposed when the component is destroyed, and the event system it is given.
using UnityEngine;
using Zenject;

namespace AlphaECS.Unity
{
    public class ComponentBehaviour : MonoBehaviour
    {
        public UniRx.CompositeDisposable Disposer { get; private set; } = new UniRx.CompositeDisposable();

        public IEventSystem EventSystem { get; set; }

        [Inject]
        public virtual void Initialize(IEventSystem eventSystem)
        {
            EventSystem = eventSystem;
        }

        void OnDestroy()
        {
            Disposer.Dispose();
        }
    }
}
