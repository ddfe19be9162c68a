using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DPBackend;
using DRATEREX.Base.Data;
using DRATEREX.IAP;
using DRATEREX.IAP.Promises;
using UnityEngine;

namespace DRATEREX.Base
{
    /// <summary>
    /// Core of the SDK, one object kept across scenes: it launches the modules, fetches their data
    /// from the backend and runs the SDK's tasks.
    /// </summary>
    public class DPBase : MonoBehaviour
    {
        private static DPBase instance;
        private readonly List<IDPBaseModuleProxy> modules = new List<IDPBaseModuleProxy>();
        private readonly HashSet<IDPBaseModuleProxy> initializedModules = new HashSet<IDPBaseModuleProxy>();
        private int pendingLaunches;

        public static DPBase Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject gameObject = new GameObject("DPBase");
                    DontDestroyOnLoad(gameObject);
                    instance = gameObject.AddComponent<DPBase>();
                }

                return instance;
            }
        }

        /// <summary>
        /// True while a module shows something over the game. Asking does not create DPBase.
        /// </summary>
        public static bool IsOnScreen
        {
            get { return instance != null && instance.modules.Exists(module => module.IsModuleOnScreen()); }
        }

        public event Action OnUtilitiesAndModulesLaunched;

        public DPBaseRuntimeCoreData RuntimeCoreData { get; } = new DPBaseRuntimeCoreData();

        /// <summary>
        /// The first call loads and initializes the modules. OnUtilitiesAndModulesLaunched follows
        /// a frame after every module has told it is initialized, once for each call.
        /// </summary>
        public void LaunchUtilitiesAndModules()
        {
            if (modules.Count == 0)
            {
                modules.Add(new IAPModule());
                foreach (IDPBaseModuleProxy module in modules)
                {
                    DPLogger.Log("DPBase: launching " + module.GetModuleKey());
                    module.LoadAndInitializeModule();
                }
            }

            pendingLaunches++;
            RaiseLaunchedWhenReady();
        }

        /// <summary>
        /// What a module calls once it is initialized.
        /// </summary>
        public void SetModuleInitialized(IDPBaseModuleProxy module)
        {
            initializedModules.Add(module);
            RaiseLaunchedWhenReady();
        }

        private void RaiseLaunchedWhenReady()
        {
            if (initializedModules.Count == modules.Count)
            {
                for (; pendingLaunches > 0; pendingLaunches--)
                {
                    StartCoroutine(RaiseLaunchedNextFrame());
                }
            }
        }

        private IEnumerator RaiseLaunchedNextFrame()
        {
            yield return null;
            OnUtilitiesAndModulesLaunched?.Invoke();
        }

        /// <summary>
        /// Asks the backend for the data of one module (a DPModulesDataServicesKeys value). The
        /// promise is rejected when the backend can't be reached.
        /// </summary>
        public IPromise<string> FetchModuleData(string dataKey)
        {
            Promise<string> promise = new Promise<string>();
            BackendServer.Request(dataKey,
                content => promise.Resolve(Encoding.UTF8.GetString(content)),
                error => promise.Reject(new PromiseException(error)));
            return promise;
        }

        private void Update()
        {
            DPBaseThreadManager.RunQueuedActions();
        }
    }
}
