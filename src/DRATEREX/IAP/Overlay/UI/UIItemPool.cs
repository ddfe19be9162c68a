/*
 * Reuses UI items of one size across redraws. Get takes a free item, or has the instantiator make
 * one when none is free. RecycleAll returns every item in use to the free queue. Nothing is ever
 * removed, so the pool grows to the largest number of items handed out at once.
 */
using System.Collections.Generic;

namespace DRATEREX.IAP.Overlay.UI
{
    /// <summary>
    /// Items of one size: those already in the store first, then new ones from the instantiator.
    /// </summary>
    public class UIItemPool
    {
        private readonly Queue<IUIItem> _free;
        private readonly List<IUIItem> _inUse = new List<IUIItem>();
        private readonly IUIItemInstantiator _instantiator;

        public UIItemPool(IUIItem[] items, IUIItemInstantiator instantiator)
        {
            // The items passed in are handed out first, in array order.
            _free = new Queue<IUIItem>(items);
            _instantiator = instantiator;
        }

        public IEnumerable<IUIItem> InUse()
        {
            return _inUse;
        }

        public IUIItem Get()
        {
            IUIItem item = _free.Count > 0 ? _free.Dequeue() : _instantiator.Instantiate();
            _inUse.Add(item);
            return item;
        }

        public void RecycleAll()
        {
            foreach (IUIItem item in _inUse)
            {
                item.Recycle();
                _free.Enqueue(item);
            }

            _inUse.Clear();
        }
    }
}
