using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Purchasable item as cached and saved. Its fields are private and serialized, and change only
    /// through the constructors and setters below.
    /// </summary>
    [Serializable]
    public class IAPVendorData
    {
        [SerializeField]
        private ProductType typeOfProduct = ProductType.Consumable;

        [SerializeField]
        private bool isBought;

        [SerializeField]
        private string itemName = string.Empty;

        [SerializeField]
        private string itemPrice = string.Empty;

        [SerializeField]
        private string id = "com.zenletix.productname.itemId";

        public IAPVendorData(string itemName, string itemPrice, ProductType productType, string id)
        {
            this.itemName = itemName;
            this.itemPrice = itemPrice;
            this.typeOfProduct = productType;
            this.id = id;
        }

        /// <summary>
        /// The int is cast without a range check. A value outside ProductType's members is stored
        /// as it is.
        /// </summary>
        public IAPVendorData(string itemName, string itemPrice, int productTypeId, string id)
        {
            this.itemName = itemName;
            this.itemPrice = itemPrice;
            this.typeOfProduct = (ProductType)productTypeId;
            this.id = id;
        }
        
        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        /// <value>The name of the item.</value>
        public string ItemName => itemName;

        /// <summary>
        /// Gets the price of the item.
        /// </summary>
        /// <value>The price of the item.</value>
        public string ItemPrice => itemPrice;

        /// <summary>
        /// Gets the type of product.
        /// </summary>
        /// <value>The type of product.</value>
        public ProductType TypeOfProduct => typeOfProduct;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID => id;

        /// <summary>
        /// Determines if this item is already bought.
        /// </summary>
        /// <value><c>true</c> if this item is bought; otherwise, <c>false</c>.</value>
        public bool IsBought => isBought;

        /// <summary>
        /// Sets the name of the item.
        /// </summary>
        /// <param name="newItemName">New item name.</param>
        public void SetItemName(string newItemName)
        {
            itemName = newItemName;
        }

        /// <summary>
        /// Sets the price of the item.
        /// </summary>
        /// <param name="newItemPrice">New item price.</param>
        public void SetItemPrice(string newItemPrice)
        {
            itemPrice = newItemPrice;
        }

        /// <summary>
        /// Sets whether the item has been bought in a store.
        /// </summary>
        /// <param name="isBought"><c>true</c> if this item is bought; otherwise, <c>false</c>.</param>
        public void SetItemBought(bool isBought)
        {
            // The flag is kept only for non-consumables and subscriptions. For consumables the
            // call is ignored, so a consumable is never marked bought through this method.
            if (typeOfProduct == ProductType.NonConsumable || typeOfProduct == ProductType.Subscription)
            {
                this.isBought = isBought;
            }
        }
    }
}
