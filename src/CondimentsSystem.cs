/*
 * Opens and closes the condiments box. Once the stage toggle named CondimentsBox becomes
 * available, its isOn value drives the animator's IsOpen flag.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class CondimentsSystem : SystemBehaviour
{
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }

    const string CondimentsBox = "CondimentsBox";

    public CondimentsSystem() { }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        System.IObservable<StageToggle> stageToggleAsync = StageToggleEntities.GetStageToggleAsync(CondimentsBox, true);

        stageToggleAsync.Subscribe(toggle =>
        {
            Animator animator = toggle.GetComponent<Animator>();
            toggle.isOn.DistinctUntilChanged().Subscribe(b =>
            {
                animator.SetBool(AnimatorParameters.IsOpen, b);
            }).AddTo(Disposer).AddTo(toggle.Disposer);

            // A stage navigation event that arrives while the box is open and the camera is Idle
            // switches the toggle off, which then closes the animation through the isOn
            // subscription above.
            EventSystem.OnEvent<StageNavigationEvent>().Where(e => toggle.IsOn && e.CameraState == CameraState.Idle).Subscribe(_ =>
            {
                toggle.IsOn = false;
            }).AddTo(Disposer).AddTo(toggle.Disposer);
        }).AddTo(Disposer);
    }
}
