using System;
using DRATEREX.Deploy.Platforms;
using DRATEREX.Deploy.Platforms.Others;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Setup action.
    /// </summary>
    public class SetupAction
    {
        //Platform currently running on - different stores for different platforms. e.g. Android - Google Play etc
        private readonly IPlatform _platform;
        private readonly IAPItemDatabase _itemDatabase;
        private IStore _chosenStore;
        private bool _isSettingUp;
        private bool _hasSetupStore;

        public SetupAction(IPlatform platform, IAPItemDatabase itemDatabase)
        {
            _platform = platform;
            _itemDatabase = itemDatabase;
        }

        /// <summary>
        /// Callback for success setup.
        /// </summary>
        public event Action<IStore> OnSucceeded;

        /// <summary>
        /// Callback for failure setup. 
        /// </summary>
        public event Action<InitializeIAPBaseError> OnFailed;

        /// <summary>
        /// Public interface to initiate setup.
        /// </summary>
        public void Setup()
        {
            // A second call throws both while a setup is pending and after one succeeded. A failed
            // setup leaves _isSettingUp true, so that instance cannot be retried. IAPBase creates
            // a new SetupAction per call.
            if (_hasSetupStore || _isSettingUp)
            {
                throw new AlreadyInitializedException();
            }

            var chosenStore = CreateStore(_platform);
            if (chosenStore == null)
            {
                // Neither OnFailed nor OnSucceeded is raised here, and no flag is set, so Setup
                // can be called again.
                IAPBaseLogger.Log("No store for platform: " + _platform + " was found! IAP System is disabled.");
                return;
            }

            _chosenStore = chosenStore;

            // The flag and listeners are in place before the store's Setup runs, in case the store
            // calls back before returning.
            _isSettingUp = true;
            SetupListeners();
            SetupStore();
        }

        /// <summary>
        /// Creating specific store object depending on current runtime environment / platform.
        /// </summary>
        /// <param name="platform">For which platform should our store be setup for.</param>
        private static IStore CreateStore(IPlatform platform)
        {
            IStore chosenStore = null;
            // The editor check comes first, so in the editor the Unity store is used whatever
            // platform is passed. A platform matching no branch yields null.
            if (UnityEngine.Application.isEditor)
            {
                chosenStore = new IAPStoreUnity();
            }
            else if (platform is IOS)
            {
                chosenStore = new IAPStoreiOS();
            }
            else if (platform is Amazon)
            {
                chosenStore = new IAPStoreAmazon();
            }
            else if (platform is Google)
            {
                chosenStore = new IAPStoreGooglePlay();
            }
            else if (platform is Huawei)
            {
                chosenStore = new IAPStoreHuawei();
            }
            return chosenStore;
        }

        /// <summary>
        /// Registration of listeners related setup based on current store object.
        /// </summary>
        private void SetupListeners()
        {
            _chosenStore.OnSetupSucceeded += OnSetupSucceeded;
            _chosenStore.OnSetupFailed += OnSetupFailed;
        }

        /// <summary>
        /// Setups the store with specific store object, e.g. 'choseStore'. 
        /// </summary>
        private void SetupStore()
        {
            var items = _itemDatabase.GetItems();
            _chosenStore.Setup(items);
        }

        /// <summary>
        /// Callback for successful setup.
        /// </summary>
        private void OnSetupSucceeded()
        {
            IAPBaseLogger.Log("Store setup for " + _chosenStore.GetType() + " was successful!");
            _hasSetupStore = true;
            _isSettingUp = false;

            OnSucceeded?.Invoke(_chosenStore);
        }

        /// <summary>
        /// Handling the failed setup.
        /// </summary>
        /// <param name="initializeIAPError">Initialize IAP error.</param>
        private void OnSetupFailed(InitializeIAPBaseError initializeIAPError)
        {
            IAPBaseLogger.Log("Store setup for " + _chosenStore.GetType() + " was unsuccessful! Error: " + initializeIAPError);

            OnFailed?.Invoke(initializeIAPError);
        }
    }
}
