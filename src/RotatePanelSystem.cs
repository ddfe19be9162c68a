/*
 * Turns drag gestures on a panel into rotation of a target around a center, limited to a range and
 * snapped to multiples of a spacing when the drag ends. Nothing is wired until the stream system
 * reports the camera, because drag math needs the center's screen position. After that, every
 * RotatePanelComponent added gets handlers for begin, drag and end. These handlers are built again
 * whenever its center or target changes. The three handlers share the angle state of one setup.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class RotatePanelSystem : SystemBehaviour
{
    IGroup RotatePanelEntities;
    Camera MainCamera;

    [Inject] StreamSystem StreamSystem { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        RotatePanelEntities = CreateGroup(typeof(RotatePanelComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Only the first camera is used; later CameraReady values are ignored.
        StreamSystem.CameraReady.FirstOrDefault().Subscribe(entity =>
        {
            MainCamera = entity.GetComponent<Camera>();
            DependenciesLoaded();
        }).AddTo(Disposer);
    }

    void DependenciesLoaded()
    {
        RotatePanelEntities.OnAdd().Subscribe(entity =>
        {
            var rotatePanel = entity.GetComponent<RotatePanelComponent>();
            // Both properties emit their current value on subscribe. Skipping the target's first
            // value makes the initial setup run once, and later changes to either one rebuild it.
            rotatePanel.center.DistinctUntilChanged().Merge(
                rotatePanel.target.DistinctUntilChanged().Skip(1)
            ).Subscribe(x =>
            {
                var center = rotatePanel.Center as RectTransform;
                var target = rotatePanel.Target as RectTransform;
                // The screen position is captured once per setup, so moving the center afterwards
                // is not reflected.
                var screenPosition = MainCamera.WorldToScreenPoint(center.position);

                Vector2 centerScreenPosition = new Vector2(screenPosition.x, screenPosition.y);
                // currentAngle is the accumulated rotation, and deltaAngle is the last step.
                // smoothDisposer holds the snap animation so a new drag can cancel it.
                var smoothDisposer = new CompositeDisposable();
                Vector2 direction = Vector2.zero;
                var currentAngle = 0f;
                var deltaAngle = 0f;

                // Start
                rotatePanel.OnBeginDragAsObservable().TakeWhile(_ => center == rotatePanel.Center && target == rotatePanel.Target)
                    .Subscribe(e =>
                    {
                        // direction is the tangent to the circle at the pointer, perpendicular to
                        // the center-to-pointer vector.
                        var np = (e.position - centerScreenPosition).normalized;
                        var tmpDirection = Vector3.Cross(new Vector3(np.x, np.y, 0f), Vector3.forward).normalized;
                        direction = new Vector2(tmpDirection.x, tmpDirection.y);

                        smoothDisposer.Clear();
                    }).AddTo(Disposer).AddTo(rotatePanel.Disposer);

                // Dragging.
                rotatePanel.OnDragAsObservable().TakeWhile(_ => center == rotatePanel.Center && target == rotatePanel.Target)
                    .Subscribe(e =>
                    {
                        Vector2 np = (e.position - centerScreenPosition).normalized;
                        var tmpDirection = Vector3.Cross(new Vector3(np.x, np.y, 0f), Vector3.forward).normalized;

                        var minAngleVector = Quaternion.AngleAxis(rotatePanel.range.MinValue, -center.forward) * center.up;
                        var maxAngleVector = Quaternion.AngleAxis(rotatePanel.range.MaxValue, -center.forward) * center.up;

                        var currentVector = Quaternion.AngleAxis(deltaAngle, -target.forward) * target.up;

                        // The sine of the swept angle is the dot product of the new radial vector
                        // with the previous tangent. Example: from np=(1,0) the tangent is (0,-1).
                        // A move to np=(0.985,-0.174) gives a dot of 0.174, so deltaAngle is about
                        // 10.
                        deltaAngle = Mathf.Rad2Deg * Mathf.Asin(Vector2.Dot(np, direction));

                        var futureAngle = Mathf.Clamp(currentAngle + deltaAngle, -360f, 360f);
                        // If the step would leave the range, it is replaced by a step of the same
                        // sign. Its size is the angle between target.up and the nearer limit
                        // vector.
                        if (futureAngle < rotatePanel.range.MinValue || futureAngle > rotatePanel.range.MaxValue)
                        {
                            var changeVector = deltaAngle < 0f ? -1 : 1;
                            var angleToMin = Vector3.Angle(target.up, minAngleVector);
                            var angleToMax = Vector3.Angle(target.up, maxAngleVector);
                            var closestAngle = angleToMin < angleToMax ? angleToMin : angleToMax;
                            deltaAngle = changeVector * closestAngle;
                        }

                        currentAngle = Mathf.Clamp(currentAngle + deltaAngle, -360f, 360f);
                        target.RotateAround(center.position, -center.forward, deltaAngle);
                        // The current tangent becomes the reference for the next drag event.
                        direction = new Vector2(tmpDirection.x, tmpDirection.y);
                    }).AddTo(Disposer).AddTo(rotatePanel.Disposer);

                // End.
                rotatePanel.OnEndDragAsObservable().TakeWhile(_ => center == rotatePanel.Center && target == rotatePanel.Target)
                    .Subscribe(_ =>
                    {
                        // This picks a number of spacing steps, and a partial step is pushed
                        // toward the last drag direction. Example with spacing 30 and currentAngle
                        // 45: a positive delta gives 2 (snap to 60), a negative delta gives 0, and
                        // zero gives 1 (snap to 30).
                        var margin = currentAngle % rotatePanel.spacing != 0 ?
                                        (deltaAngle != 0 ? (deltaAngle < 0 ? (int)(currentAngle / rotatePanel.spacing) - 1 : (int)(currentAngle / rotatePanel.spacing) + 1) : (int)(currentAngle / rotatePanel.spacing))
                                        : currentAngle / rotatePanel.spacing;

                        // The range limits are truncated toward zero to multiples of spacing. For
                        // example, -50..100 with spacing 30 becomes -30..90.
                        var minInt = rotatePanel.spacing * (int)(rotatePanel.range.MinValue / rotatePanel.spacing);
                        var maxInt = rotatePanel.spacing * (int)(rotatePanel.range.MaxValue / rotatePanel.spacing);

                        var target1 = Mathf.Clamp(rotatePanel.spacing * margin, minInt, maxInt);

                        Observable.EveryUpdate().TakeWhile(__ => target1 != currentAngle).Subscribe(__ =>
                        {
                            // The angle eases toward target1 every frame and jumps to it once
                            // within 0.1 degree, so the TakeWhile can end. The rotation applied
                            // each frame is only the change in angle.
                            var tmpAngle = Mathf.LerpAngle(currentAngle, target1, rotatePanel.smooth * Time.deltaTime);
                            if (Mathf.Abs(target1 - tmpAngle) < 0.1f)
                            {
                                tmpAngle = target1;
                            }
                            target.RotateAround(center.position, -center.forward, tmpAngle - currentAngle);
                            currentAngle = tmpAngle;
                        }).AddTo(Disposer).AddTo(rotatePanel.Disposer).AddTo(smoothDisposer);

                    }).AddTo(Disposer).AddTo(rotatePanel.Disposer);
            }).AddTo(Disposer).AddTo(rotatePanel.Disposer);
        }).AddTo(Disposer);
    }
}
