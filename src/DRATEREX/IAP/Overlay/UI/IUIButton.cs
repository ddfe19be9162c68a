/*
 * Button with a settable Click action and ButtonData.
 */
using System;
using DRATEREX.IAP.Overlay.Data;

namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUIButton : IUIElement
	{
		Action Click
		{
			get;
			set;
		}

		DRATEREX.IAP.Overlay.Data.ButtonData ButtonData
		{
			get;
			set;
		}
	}
}
