/*
 * Returns localized IAP text as promises, loading the DPIAP module language the first time a text
 * is requested. Requests made before the load finishes are held under their English text and
 * resolved together when the load callback fires. Requests made after that resolve at once.
 */
using System.Collections.Generic;
using DRATEREX.Base.Language;
using JetBrains.Annotations;
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay.Unity
{
    [UsedImplicitly]
    public class UnityTranslator : ITranslator
    {
        private bool _loadingModule;
        private bool _languageLoaded;

        private readonly Dictionary<string, Promise<string>> _waitingPromises =
            new Dictionary<string, Promise<string>>();

        public IPromise<string> GetLocalizedText(string englishText)
        {
            Promise<string> result = new Promise<string>();

            if (_languageLoaded)
            {
                ResolvePromise(result, englishText);
            }
            else
            {
                // Dictionary.Add throws if the same English text is requested twice while the
                // language is still loading.
                _waitingPromises.Add(englishText, result);
                if (!_loadingModule)
                {
                    DPBaseLanguageManager.Instance.LoadModuleLanguage("DPIAP", HandleOnModuleLanguageLoaded);
                    // The flag ensures the module load is requested only once, however many texts
                    // are waiting.
                    _loadingModule = true;
                }
            }

            return result;
        }

        private void HandleOnModuleLanguageLoaded()
        {
            _languageLoaded = true;
            // Resolves each waiting promise with the lookup for its own English key, then empties
            // the table.
            foreach (KeyValuePair<string, Promise<string>> waitingPromiseKeyValue in _waitingPromises)
            {
                ResolvePromise(waitingPromiseKeyValue.Value, waitingPromiseKeyValue.Key);
            }
            _waitingPromises.Clear();
        }

        private static void ResolvePromise(IPendingPromise<string> promise, string englishText)
        {
            promise.Resolve(DPBaseLanguageManager.Instance.GetModuleLocalizedText("DPIAP", englishText, false));
        }
    }
}
