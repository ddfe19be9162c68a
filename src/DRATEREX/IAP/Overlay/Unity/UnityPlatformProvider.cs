/*
 * Bundles the Unity implementations of the overlay's platform services into one IPlatformProvider:
 * scheduling, UI and sprite loading, logging, IAP data, parent lock, screen info, translation,
 * popups and analytics. Each service is created once in the constructor and exposed through a
 * property that has a private setter. Platform is the exception: it is not stored, and every read
 * asks BuildChecker again.
 */
using DRATEREX.Deploy.Platforms;
using DRATEREX.Deploy.Runtime;
using DRATEREX.IAP.Overlay.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class UnityPlatformProvider : IPlatformProvider
    {
        public UnityPlatformProvider()
        {
            Scheduler = new Scheduler();
            UILoader = new UILoader();
            SpriteLoader = new SpriteLoader();
            Logger = new IAPLogger();
            IAPDataLoader = new IAPDataLoader();
            ParentLocker = new ParentLocker();
            ScreenInfo = new ScreenInfo();
            Translator = new UnityTranslator();
            PopupDisplayer = new PopupDisplayer();
            AnalyticEventLogger = new AnalyticEventLogger();
        }

        public IScheduler Scheduler { get; private set; }
        public IUILoader UILoader { get; private set; }
        public Data.ISpriteLoader SpriteLoader { get; private set; }
        public ILogger Logger { get; private set; }
        public Data.IIAPDataLoader IAPDataLoader { get; private set; }
        public IParentLocker ParentLocker { get; private set; }
        public IScreenInfo ScreenInfo { get; private set; }
        public ITranslator Translator { get; private set; }
        public IPopupDisplayer PopupDisplayer { get; private set; }
        public IAnalyticEventLogger AnalyticEventLogger { get; private set; }
        public IPlatform Platform { get { return BuildChecker.GetPlatform(); } }
    }
}
