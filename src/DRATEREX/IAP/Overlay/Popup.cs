namespace DRATEREX.IAP.Overlay
{
    /// <summary>
    /// Shows a message to the player, translated, with an OK button.
    /// </summary>
    public static class Popup
    {
        private static IPopupDisplayer displayer;
        private static ITranslator translator;

        public static void SetUp(IPopupDisplayer popupDisplayer, ITranslator popupTranslator)
        {
            displayer = popupDisplayer;
            translator = popupTranslator;
        }

        /// <summary>
        /// popupID names the message in the log; it may be null.
        /// </summary>
        public static void Display(string englishMessage, string popupID)
        {
            DPLogger.Log("IAP popup " + popupID + ": " + englishMessage);
            translator.GetLocalizedText(englishMessage).Then(message =>
                translator.GetLocalizedText("OK").Then(buttonText => displayer.Display(message, buttonText)));
        }
    }
}
