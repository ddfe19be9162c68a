/*
 * Connects the DRATEREX framework to the ECS event system. It installs an IAP listener, registers
 * callbacks that republish framework notifications as ECS events, and then starts the framework's
 * utilities and modules. Handlers are added in OnEnable before the launch call and removed in
 * OnDisable. Enable and disable must therefore stay paired, or re-enabling would add the handlers
 * twice.
 */
using AlphaECS.Unity;
using DRATEREX.Base;
using DRATEREX.Base.GameSettings;
using DRATEREX.Base.Iso;
using DRATEREX.IAP;
using DRATEREX.Starter2;
using UnityEngine;
using UnityEngine.Events;
using DRATEREX.Base.Language;

public class DPFrameworkSetupSystem : SystemBehaviour
{
    private const string moduleKey = "CustomText";
    private const string msgID = "Vegetarian";

    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // The listener is set once in Initialize, not on each enable.
        IAP.Listener = new IAPListener();
    }


    public override void OnEnable()
    {
        base.OnEnable();

        DPBase.Instance.OnUtilitiesAndModulesLaunched += OnUtilitiesAndModulesLaunched;
        DPGameSettingsController.OnSettingsDataChangedWithType += OnSettingsDataChanged;

        // The custom settings toggle is created only after the module's language finishes loading,
        // using the localized text for msgID. The false passed as the second argument sets the
        // toggle's initial state.
        DPBaseLanguageManager.Instance.LoadModuleLanguage(moduleKey, () => {
            DPGameSettingsController.SetupCustomToggle(DPBaseLanguageManager.Instance.GetModuleLocalizedText(moduleKey, msgID, false), false);
        });

        // Launching after the handlers are attached lets OnUtilitiesAndModulesLaunched receive the
        // completion callback.
        DPBase.Instance.LaunchUtilitiesAndModules();
    }

    private void OnUtilitiesAndModulesLaunched()
    {
        // Tells ECS systems the framework is ready. The starter is then released, if one exists.
        EventSystem.Publish(new UtilitiesAndModulesLaunchedEvent(true));

        if (DPStarter.IsPresent)
        {
            DPStarter.Instance.Release();
        }
    }

    private void OnSettingsDataChanged(DPGameSettingsModuleType type)
    {
        // Republishes the changed module type together with its current status, read from the
        // controller when the change is reported.
        EventSystem.Publish(new SettingsDataChangedEvent(type, DPGameSettingsController.GetModuleStatus(type)));
    }

    public override void OnDisable()
    {
        base.OnDisable();

        DPBase.Instance.OnUtilitiesAndModulesLaunched -= OnUtilitiesAndModulesLaunched;
        DPGameSettingsController.OnSettingsDataChangedWithType -= OnSettingsDataChanged;
    }
}
