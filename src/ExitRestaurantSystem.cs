/*
 * Runs an exit button that needs two presses: the first arms confirmation, and the second clears
 * the recipe streams, unloads the kitchen and recipe scenes and loads the first intro scene. A
 * press is either a pointer click or the confirmable toggle turning on. Each press flips
 * IsConfirming, so the exit runs only when the flag was already set. The exit panel is shown only
 * while the camera targets a table.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class ExitRestaurantSystem : SystemBehaviour
{
    #region Fields
    public StageToggle ExitButtonPanelToggle;
    public ConfirmableButtonComponent ExitButton;

    public MultiSceneSetup IntroSetup;
    public MultiSceneSetup OpenKitchenSetup;
    public MultiSceneSetup RecipeSetup;

    private CameraComponent Camera;
    #endregion
    #region Properties
    [Inject]
    public StreamSystem StreamSystem { get; set; }
    [Inject]
    public CameraEntities Cameras { get; set; }
    #endregion

    #region Public methods
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // The unload list is built once per enable from two setup comparisons and then joined, so
        // a scene present in both results appears twice.
        var scenesToUnload = SceneUtilities.GetScenesToUnload(OpenKitchenSetup, IntroSetup).ToList();
        scenesToUnload.AddRange(SceneUtilities.GetScenesToUnload(RecipeSetup, IntroSetup).ToList());

        Cameras.OnAdd().Subscribe(entity =>
        {
            Camera = entity.GetComponent<CameraComponent>();
            // Repeated targets are skipped, and each change reaches the panel one frame later.
            Camera.CameraTarget.DistinctUntilChanged().DelayFrame(1).Subscribe(target =>
            {
                ExitButtonPanelToggle.isOn.Value = target.Type == CameraTargetTag.Table;
            }).AddTo(Disposer);
        }).AddTo(Disposer);

        Observable.Merge(
            ExitButton.OnPointerClickAsObservable().Select(_ => true),
            ExitButton.ConfirmableToggle.isOn.DistinctUntilChanged())
            .Where(b => b)
            .Subscribe(unused =>
            {
                // The exit runs only on the press after the arming press. The flip below then
                // clears the flag.
                if (ExitButton.IsConfirming.Value)
                {
                    StreamSystem.RecipeStartedAndFaded.Value = null;
                    StreamSystem.RecipeRestartedAndFaded.Value = null;
                    StreamSystem.RecipeCompletedAndFaded.Value = null;
                    foreach (var sceneName in scenesToUnload)
                    {
                        EventSystem.Publish<UnloadSceneEvent>(new UnloadSceneEvent(sceneName, true));
                    }

                    EventSystem.Publish<LoadSceneEvent>(new LoadSceneEvent(IntroSetup.Setups[0].path, true));
                }
                ExitButton.IsConfirming.Value = !ExitButton.IsConfirming.Value;

                // The toggle is set back off a frame later so that DistinctUntilChanged above sees
                // a false value. Without this, a toggle left on would never emit true again.
                Observable.NextFrame().Where(_ => ExitButton.ConfirmableToggle.IsOn).Subscribe(_ =>
                {
                    ExitButton.ConfirmableToggle.IsOn = false;
                }).AddTo(Disposer).AddTo(ExitButton.Disposer);
            }).AddTo(Disposer);

        // The panel starts visible until the first camera target decides otherwise.
        ExitButtonPanelToggle.isOn.Value = true;
    }
    #endregion
}
