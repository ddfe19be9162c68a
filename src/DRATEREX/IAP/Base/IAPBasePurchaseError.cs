/*
 * Reasons a purchase can fail, with None as the zero value.
 */
namespace DRATEREX.IAP.Base
{
	public enum IAPBasePurchaseError
	{
		None,
		Unknown,
		IAPUnavailable,
		ExistingPurchasePending,
		ItemUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		StoreNotSetup
	}
}
