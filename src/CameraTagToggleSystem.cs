/*
 * Keeps stage toggles that are tagged with a camera target type in step with the camera. When the
 * camera starts a transition toward a different type, the toggle is switched off. When the camera
 * comes to rest on the matching type, the toggle is switched on. Each toggle entity reacts to the
 * state changes of every camera in the injected group.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using Zenject;

public class CameraTagToggleSystem : SystemBehaviour
{
    #region Fields - Injected
    
    [Inject] 
    public CameraEntities CameraGroup;

    #endregion
    
    #region Private Properties

    IGroup cameraTagToggleGroup;

    #endregion

    #region Public Methods - Runtime

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        cameraTagToggleGroup = CreateGroup(typeof(CameraTagComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // SelectMany runs the selector for each camera paired with every toggle entity, so a camera
        // added later also subscribes against each toggle entity. The selector's result is unused; it exists
        // only to set up subscriptions.
        CameraGroup.OnAdd().SelectMany(cameraEntity => cameraTagToggleGroup.OnAdd(), (cameraEntity, entity) =>
        {
            var cameraTag = entity.GetComponent<CameraTagComponent>();
            var toggle = entity.GetComponent<StageToggle>();
            var view = entity.GetComponent<ViewComponent>();
            var camera = cameraEntity.GetComponent<CameraComponent>();
            
            camera.State.DistinctUntilChanged().Subscribe(state =>
            {
                if (state == CameraState.Transitioning)
                {
                    // The target is compared at the moment the transition is reported. A toggle
                    // whose tag matches it is left unchanged.
                    if (camera.CameraTarget.Value.Type != cameraTag.Tag)
                    {
                        toggle.isOn.Value = false;
                    }
                }
                else if (state == CameraState.Idle && camera.CameraTarget.Value.Type == cameraTag.Tag)
                {
                    toggle.isOn.Value = true;
                }
            }).AddTo(Disposer).AddTo(view.Disposer);

            return true;
        }).Subscribe().AddTo(Disposer);
    }

    #endregion
}
