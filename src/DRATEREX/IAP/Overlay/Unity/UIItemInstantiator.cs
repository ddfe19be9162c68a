using DRATEREX.IAP.Overlay.UI;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Makes new store items from the item prefab, under the scrolling content.
    /// </summary>
    public class UIItemInstantiator : MonoBehaviour, IUIItemInstantiator
    {
        [SerializeField]
        private UIItem _prefab;
        [SerializeField]
        private Transform _parent;

        public IUIItem Instantiate()
        {
            UIItem item = UnityEngine.Object.Instantiate(_prefab, _parent);
            item.Initialize();
            return item;
        }
    }
}
