// Stand-in for AlphaECS.Unity's ComponentBehaviour: a MonoBehaviour part of an entity, with a
// Disposer that is disposed when the component is destroyed.
using UnityEngine;

namespace AlphaECS.Unity
{
    public class ComponentBehaviour : MonoBehaviour
    {
        public UniRx.CompositeDisposable Disposer { get; private set; } = new UniRx.CompositeDisposable();

        void OnDestroy()
        {
            Disposer.Dispose();
        }
    }
}
