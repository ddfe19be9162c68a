/*
 * Single source for each service the IAP overlay uses: scheduling, UI and sprite loading, logging,
 * data loading, parent lock, popups, translation, screen info, analytics and the platform. All
 * members are get-only, so implementations decide how each service is built.
 */
namespace DRATEREX.IAP
{
	public interface IPlatformProvider
	{
		DRATEREX.IAP.Overlay.IScheduler Scheduler
		{
			get;
		}

		DRATEREX.IAP.Overlay.UI.IUILoader UILoader
		{
			get;
		}

		DRATEREX.IAP.Overlay.Data.ISpriteLoader SpriteLoader
		{
			get;
		}

		DRATEREX.IAP.Overlay.ILogger Logger
		{
			get;
		}

		DRATEREX.IAP.Overlay.Data.IIAPDataLoader IAPDataLoader
		{
			get;
		}

		DRATEREX.IAP.Overlay.UI.IParentLocker ParentLocker
		{
			get;
		}

		DRATEREX.IAP.Overlay.IPopupDisplayer PopupDisplayer
		{
			get;
		}

		DRATEREX.IAP.Overlay.ITranslator Translator
		{
			get;
		}

		DRATEREX.IAP.Overlay.UI.IScreenInfo ScreenInfo
		{
			get;
		}

		DRATEREX.IAP.Overlay.IAnalyticEventLogger AnalyticEventLogger
		{
			get;
		}

		DRATEREX.Deploy.Platforms.IPlatform Platform
		{
			get;
		}
	}
}
