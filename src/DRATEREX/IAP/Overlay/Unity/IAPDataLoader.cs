/*
 * Loads the store's backend data from DPBase through the proxy or from a JSON file under the
 * persistent data path, and writes that file. Every load resolves its promise with a
 * BackendDataLoadingResult and never rejects it: the data with LoadingError.None, or null data
 * with an error that says which step failed. The file methods do their work before returning, so
 * their promises come back already settled. LoadFromCache reads the file without checking that it
 * exists, so it expects HasDataCached to be true.
 */
using System;
using System.IO;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Promises;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// The store's backend data: fetched through DPBase, and kept as JSON in a file under the
    /// persistent data path for the runs that can't reach the backend.
    /// </summary>
    public class IAPDataLoader : IIAPDataLoader
    {
        private static string CachePath
        {
            get { return Path.Combine(Application.persistentDataPath, "DPIAPBackendData.json"); }
        }

        public bool HasDataCached
        {
            get { return File.Exists(CachePath); }
        }

        public IPromise<BackendDataLoadingResult> LoadFromCache()
        {
            Promise<BackendDataLoadingResult> promise = new Promise<BackendDataLoadingResult>();
            // Text that JsonUtility can't read as IAPBackendData gives CacheError.
            BackendDataLoadingResult result = Parse(File.ReadAllText(CachePath), LoadingError.CacheError);
            // Data saved under another IAPBackendData version is discarded as
            // DifferentCacheVersion rather than used.
            if (result.Data != null && result.Data.version != IAPBackendData.CurrentVersion)
            {
                result = new BackendDataLoadingResult(null, LoadingError.DifferentCacheVersion);
            }

            promise.Resolve(result);
            return promise;
        }

        public IPromise SaveToCache(IAPBackendData data)
        {
            Promise promise = new Promise();
            // Replaces any earlier cache, and the version written here is the one LoadFromCache
            // checks.
            File.WriteAllText(CachePath, JsonUtility.ToJson(data));
            promise.Resolve();
            return promise;
        }

        /// <summary>
        /// A forced refresh first tells DPBase that the backend's version was asked for.
        /// </summary>
        public IPromise<BackendDataLoadingResult> LoadFromInternet(IDPBaseProxy moduleProxy, bool forceRefresh = false)
        {
            if (forceRefresh)
            {
                moduleProxy.SetBackendVersionRequested();
            }

            Promise<BackendDataLoadingResult> promise = new Promise<BackendDataLoadingResult>();
            // A failed fetch and unreadable fetched JSON both resolve as CannotConnect, so callers
            // deal with one outcome.
            moduleProxy.GetFetchedData().Then(
                json => promise.Resolve(Parse(json, LoadingError.CannotConnect)),
                error => promise.Resolve(new BackendDataLoadingResult(null, LoadingError.CannotConnect)));
            return promise;
        }

        /// <summary>
        /// errorIfUnreadable lets each source report its own kind of failure.
        /// </summary>
        private static BackendDataLoadingResult Parse(string json, LoadingError errorIfUnreadable)
        {
            try
            {
                return new BackendDataLoadingResult(JsonUtility.FromJson<IAPBackendData>(json), LoadingError.None);
            }
            catch (Exception)
            {
                return new BackendDataLoadingResult(null, errorIfUnreadable);
            }
        }
    }
}
