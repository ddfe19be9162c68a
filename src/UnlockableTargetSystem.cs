/*
 * Shows an unlock canvas and previews a station while the camera rests on a locked target, then
 * moves the camera to the unlocked target once a matching data proxy arrives. Targets whose
 * CameraTarget type is None count as locked and all others as unlocked. Entities are matched
 * across groups by DataProxyComponent.Preference. MainCamera comes from CameraReady, and the data
 * proxy handler reads it.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class UnlockableTargetSystem : SystemBehaviour
{
    [Inject] StreamSystem StreamSystem { get; set; }

    [SerializeField] GameObject UnlockableTargetCanvas = default;

    Group LockedTargets;
    Group UnlockedTargets;
    IGroup UnlockableStations;

    CameraComponent MainCamera;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Locked targets must also carry an Animator; unlocked targets need only CameraTarget and
        // DataProxyComponent.
        LockedTargets = GroupFactory.WithPredicate(entity => new UniRx.ReactiveProperty<bool>() { Value = entity.GetComponent<CameraTarget>().Type == CameraTargetTag.None }).Create(typeof(CameraTarget), typeof(DataProxyComponent), typeof(Animator));
        UnlockedTargets = GroupFactory.WithPredicate(entity => new UniRx.ReactiveProperty<bool>() { Value = entity.GetComponent<CameraTarget>().Type != CameraTargetTag.None }).Create(typeof(CameraTarget), typeof(DataProxyComponent));
        UnlockableStations = CreateGroup(typeof(UnlockableComponent), typeof(DataProxyComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StreamSystem.CameraReady.Subscribe(entity => MainCamera = entity.GetComponent<CameraComponent>()).AddTo(Disposer);
        // Acts only while the canvas is shown. If the camera's current target is locked and its
        // Preference equals the streamed value, the camera is pointed at the unlocked target that
        // shares that Preference.
        StreamSystem.DataProxyStream.Where(_ => UnlockableTargetCanvas.activeSelf).Subscribe(dp =>
        {
            var lockedTarget = LockedTargets.Entities.Where(e => e.GetComponent<CameraTarget>() == MainCamera.CameraTarget.Value).FirstOrDefault();

            if (lockedTarget == null)
            {
                return;
            }

            var targettedProxy = lockedTarget.GetComponent<DataProxyComponent>();
            if (targettedProxy.Preference != dp)
            {
                return;
            }

            var correspondingUnlockedTarget = UnlockedTargets.Entities.Where(e => e.GetComponent<DataProxyComponent>().Preference == targettedProxy.Preference).FirstOrDefault();
            MainCamera.CameraTarget.Value = correspondingUnlockedTarget.GetComponent<CameraTarget>();
        }).AddTo(Disposer);

        // Runs one frame after each camera update. An idle camera on a locked target opens the
        // canvas and starts previewing the station that shares its Preference. Leaving locked
        // targets closes the canvas and stops previews on every station.
        StreamSystem.CameraStream.DelayFrame(1).Subscribe(cameraComponent =>
        {
            var unlockableTarget = LockedTargets.Entities.Where(e => e.GetComponent<CameraTarget>() == cameraComponent.CameraTarget.Value).FirstOrDefault();

            if (unlockableTarget != null && !UnlockableTargetCanvas.activeSelf && cameraComponent.State.Value == CameraState.Idle)
            {
                UnlockableTargetCanvas.SetActive(true);
                var stationToPreview = UnlockableStations.Entities.Where(e => e.GetComponent<DataProxyComponent>().Preference == unlockableTarget.GetComponent<DataProxyComponent>().Preference).FirstOrDefault();
                var animator = stationToPreview.GetComponent<Animator>();
                // The close branch below clears IsPreviewing on all stations but does not disable
                // their Animators again.
                animator.enabled = true;
                animator.SetBool(UnlockableTargetParameters.IsPreviewing, true);
            }
            else if (unlockableTarget == null && UnlockableTargetCanvas.activeSelf)
            {
                UnlockableTargetCanvas.SetActive(false);
                UnlockableStations.Entities.ForEachRun(e => e.GetComponent<Animator>().SetBool(UnlockableTargetParameters.IsPreviewing, false));
            }
        }).AddTo(Disposer);
    }

    public override void Dispose()
    {
        base.Dispose();

        // The predicate groups come from GroupFactory directly, so they are disposed here
        // alongside the base disposal.
        LockedTargets.Dispose();
        UnlockedTargets.Dispose();
    }
}
