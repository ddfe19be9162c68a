/*
 * Label element carrying LabelData.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUILabel : IUIElement
	{
		DRATEREX.IAP.Overlay.Data.LabelData LabelData
		{
			get;
			set;
		}
	}
}
