/*
 * Show or hide status; values start at 1, so zero is unnamed.
 */
namespace DRATEREX.CrossPromotion
{
	public enum CrossPromotionStatus
	{
		Hide = 1,
		Show
	}
}
