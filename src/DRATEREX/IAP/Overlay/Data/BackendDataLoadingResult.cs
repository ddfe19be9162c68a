namespace DRATEREX.IAP.Overlay.Data
{
    /// <summary>
    /// Data is null unless Error is None.
    /// </summary>
    public class BackendDataLoadingResult
    {
        public readonly IAPBackendData Data;
        public readonly LoadingError Error;

        public BackendDataLoadingResult(IAPBackendData data, LoadingError error)
        {
            Data = data;
            Error = error;
        }
    }
}
