using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// IAP item database.
    /// </summary>
    [Serializable]
    public class IAPItemDatabase
    {
        /// <summary>
        /// Serialized along with the items, so saved data carries this value.
        /// </summary>
        [SerializeField]
        [UsedImplicitly]
        private int _version = 2;

        /// <summary>
        /// Item list.
        /// </summary>
        [SerializeField]
        private List<IAPVendorData> _items = new List<IAPVendorData>();

        /// <summary>
        /// Adds an item to our datastructure.
        /// </summary>
        /// <param name="newItem">New item.</param>
        public void AddItem(IAPVendorData newItem)
        {
            // The first item with a given ID wins. Later items with the same ID are dropped
            // without notice.
            var match = _items.Find(e => e.ID == newItem.ID);
            if (match != null)
            {
                return;
            }

            _items.Add(newItem);
        }

        /// <summary>
        /// Gets a copy of the item data and returns a list.
        /// </summary>
        /// <returns>The items.</returns>

        public List<IAPVendorData> GetItems()
        {
            // Only the list is copied. Adding to or removing from it leaves the database
            // unchanged, but changing an item changes the stored one.
            var copy = new List<IAPVendorData>(_items);
            return copy;
        }

        /// <summary>
        /// Loops through our item list and returns the item with a
        /// specific product identifier
        /// </summary>
        /// <returns>The item data from identifier.</returns>
        /// <param name="itemId">Item identifier.</param>
        [CanBeNull]
        public IAPVendorData GetItemDataFromId(string itemId)
        {
            // Returns null when no item has this ID.
            var itemData = _items.Find(e => e.ID == itemId);
            return itemData;
        }

        /// <summary>
        /// Determines if item has been already bought.
        /// </summary>
        /// <returns><c>true</c> if the item is bought; otherwise, <c>false</c>.</returns>
        /// <param name="itemID">Item ID.</param>
        public bool IsItemPurchased(string itemID)
        {
            bool isPurchased = false;
            IAPVendorData itemData = GetItemDataFromId(itemID);
            // An unknown ID is logged and counts as not purchased.
            if (itemData == null)
            {
                IAPBaseLogger.Log("Error: Could not find " + itemID + " in IsItemBought().");
            }
            else
            {
                isPurchased = itemData.IsBought;
            }
            return isPurchased;
        }
    }
}
