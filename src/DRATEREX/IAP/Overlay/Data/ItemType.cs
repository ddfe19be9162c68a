/*
 * Purchase item kinds: consumable, non-consumable or subscription.
 */
namespace DRATEREX.IAP.Overlay.Data
{
	public enum ItemType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
