/*
 * Start-up runs as a chain of promise callbacks, so each stage begins only after the one before
 * has settled. A failed view load is only logged and the chain goes on, but the client then never
 * gets DoUILoaded. Data comes from LoadFromInternet first. The cache is used only when the
 * download reports an error and a cache exists, and CannotConnect follows when neither gives data.
 * Each data path that resolves ends in one DoModuleInitialized call.
 */
using DRATEREX.IAP.Overlay.Data;

namespace DRATEREX.IAP.Overlay
{
    /// <summary>
    /// Starts the overlay in order: its views, then its data (from the backend, else from the
    /// cache), then the store, telling the client at each stage. The module counts as
    /// initialized once the store has been asked to set up, or once no data could be had.
    /// </summary>
    public class IAPFlow
    {
        private readonly IPlatformProvider _provider;
        private readonly IIAPBaseConnector _connector;
        private readonly IFlowClient _client;

        public IAPFlow(IPlatformProvider provider, IIAPBaseConnector connector, IFlowClient client)
        {
            _provider = provider;
            _connector = connector;
            _client = client;
        }

        public void Start()
        {
            _provider.UILoader.LoadUI().Then(views =>
            {
                _client.DoUILoaded(views);
                LoadData();
            }, error =>
            {
                _provider.Logger.Log(error.Message);
                LoadData();
            });
        }

        private void LoadData()
        {
            IIAPDataLoader loader = _provider.IAPDataLoader;
            loader.LoadFromInternet(_client.DPBaseProxy).Then(downloaded =>
            {
                if (downloaded.Error == LoadingError.None)
                {
                    // Fresh data is cached before it is used, so a later run without a connection
                    // can fall back to it.
                    loader.SaveToCache(downloaded.Data);
                    _client.DoBackendDataDownloaded(downloaded.Data);
                    SetupStore(downloaded.Data);
                }
                else if (loader.HasDataCached)
                {
                    loader.LoadFromCache().Then(cached =>
                    {
                        if (cached.Error == LoadingError.None)
                        {
                            _client.DoCachedBackendDataLoaded(cached.Data);
                            SetupStore(cached.Data);
                        }
                        else
                        {
                            CannotConnect();
                        }
                    });
                }
                else
                {
                    CannotConnect();
                }
            });
        }

        private void CannotConnect()
        {
            _client.DoCannotConnectBackendServer();
            _client.DoModuleInitialized();
        }

        private void SetupStore(IAPBackendData data)
        {
            // The cast expects every rejection to be an IAPBaseConnector.SetupException, which is
            // what that class's Setup rejects with.
            _connector.Setup(data).Then(
                items => _client.DoIAPBaseSetupSucceeded(data),
                error => _client.DoIAPBaseSetupFailed(((IAPBaseConnector.SetupException)error).Error));
            // This is called as soon as setup is requested, not from its callbacks. Setup can stay
            // pending on a platform with no store, and the module must still count as initialized.
            _client.DoModuleInitialized(data.abTesting);
        }
    }
}
