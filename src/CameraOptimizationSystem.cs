/*
 * Keeps two overlay cameras active only while something they serve is visible. The parents-lock
 * camera follows the lock manager's visibility, which Update checks every frame. The shop camera
 * follows whether the shop panel or shop button GameObject is active. All wiring waits one frame
 * after OnEnable, and the shop objects are looked up when the first launched utilities-and-modules
 * event arrives. Enable requests made before the shop camera is found are held until it is
 * assigned.
 */
using AlphaECS;
using AlphaECS.Unity;
using DRATEREX.IAP.Overlay.Unity;
using DPParentsLock;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class CameraOptimizationSystem : SystemBehaviour
{
    #region Fields

    GameObject ShopPanel;
    GameObject ShopButton;
    private GameObject ParentsLockUI;
    private GameObject ParentsLockCamera;
    GameObjectReactiveProperty ShopCamera = new GameObjectReactiveProperty();
    /// <summary>
    /// These flags are serialized, so their current values show in the inspector.
    /// </summary>
    [SerializeField] BoolReactiveProperty ShopCameraEnabled = new BoolReactiveProperty();
    [SerializeField] private BoolReactiveProperty ParentsLockCameraEnabled = new BoolReactiveProperty();

    #endregion

    #region Properties

    [Inject]
    private StreamSystem StreamSystem { get; set; }
    
    #endregion

    #region Unity Methods

    public override void OnEnable()
    {
        base.OnEnable();

        Observable.NextFrame().Subscribe(_ =>
        {
            // While no camera is cached, each change searches again for a lock manager and takes
            // its child camera. Once found, the camera is reused.
            ParentsLockCameraEnabled.DistinctUntilChanged().Subscribe(isEnabled =>
            {
                if (ParentsLockCamera == null)
                {
                    var lockController = FindObjectOfType<DPParentsLockManager>();
                    if (lockController!= null)
                    {
                        ParentsLockCamera = lockController.GetComponentInChildren<Camera>().gameObject;
                    }
                }
                
                if (ParentsLockCamera != null)
                {
                    ParentsLockCamera.SetActive(isEnabled);
                }
            }).AddTo(Disposer);

            // For each enable value, SelectMany waits until ShopCamera holds a non-null object and
            // then emits that value once, so SetActive never runs on null. For example, a true set
            // before the camera is assigned is applied only when ShopCamera.Value is set.
            ShopCameraEnabled.DistinctUntilChanged().SelectMany(isEnabled =>
                ShopCamera.DistinctUntilChanged().StartWith(ShopCamera.Value).Where(go => go != null).FirstOrDefault().Select(_1 => isEnabled)
            ).Subscribe(isEnabled =>
            {
                ShopCamera.Value.SetActive(isEnabled);
            }).AddTo(Disposer);
            
            StreamSystem.UtilitiesAndModulesStream.Where(evt => evt.Launched).FirstOrDefault().Subscribe(_1 =>
            {
                var shopOverlay = FindObjectOfType<UnityUIStorage>();
                if (shopOverlay != null)
                {
                    ShopPanel = shopOverlay.GetComponentInChildren<UnityStoreUI>(true).gameObject;
                    ShopButton = shopOverlay.GetComponentInChildren<UnityStarterUI>(true).gameObject;
                    // The camera is assigned before ShopCameraEnabled, so the enable value
                    // computed next finds a non-null camera.
                    ShopCamera.Value = shopOverlay.GetComponentInChildren<Camera>(true).gameObject;
                    // The starting state is taken from the objects' current activeness before any
                    // change is observed.
                    ShopCameraEnabled.Value = ShopPanel.activeSelf || ShopButton.activeSelf;
                }
                
                // Any enable or disable of the panel or the button recomputes the flag. The
                // subscription ends when the system is disposed or either GameObject is destroyed.
                ShopPanel.OnEnableAsObservable().Merge(ShopPanel.OnDisableAsObservable()).Merge(ShopButton.OnEnableAsObservable()).Merge(ShopButton.OnDisableAsObservable()).Subscribe(_2 =>
                {
                    ShopCameraEnabled.Value = ShopPanel.activeSelf || ShopButton.activeSelf;
                }).AddTo(Disposer).AddTo(ShopPanel).AddTo(ShopButton);
            }).AddTo(Disposer);
        }).AddTo(Disposer);
    }

    private void Update()
    {
        // The property is written only when it differs from the manager's visibility, so it emits
        // once per visibility change instead of every frame.
        if ((DPParentsLockManager.IsActiveAndVisible) && !ParentsLockCameraEnabled.Value)
        {
            ParentsLockCameraEnabled.Value = true;
        }
        else if (!DPParentsLockManager.IsActiveAndVisible && ParentsLockCameraEnabled.Value)
        {
            ParentsLockCameraEnabled.Value = false;
        }
    }

    #endregion
}
