/*
 * Drives analog clock hands from the system clock. For each entity with a ClockComponent, a
 * one-second timer writes the current 12-hour hour and minute into its reactive properties. A
 * second subscription turns any change of either value into Z rotations of the hour and minute
 * hand transforms. Both subscriptions end when either the system's or the entity view's disposer
 * is disposed.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using UniRx;
using UnityEngine;

public class ClockSystem : SystemBehaviour
{
    private IGroup ClockEntities;

    public override void Initialize(
        IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        ClockEntities = CreateGroup(typeof(ClockComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ClockEntities.OnAdd().Subscribe(entity =>
        {
            var view = entity.GetComponent<ViewComponent>();
            var clock = entity.GetComponent<ClockComponent>();

            // Interval first fires after one second, so the hands keep their scene pose until
            // then.
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                var now = DateTime.Now;
                // Folds 24-hour time into 0–11: 15 becomes 3 and 12 becomes 0.
                clock.Hour.Value = now.Hour < 12 ? now.Hour : now.Hour - 12;
                clock.Minute.Value = now.Minute;
            }).AddTo(Disposer).AddTo(view.Disposer);

            Observable.Merge(clock.Hour.DistinctUntilChanged(),
                clock.Minute.DistinctUntilChanged()).Subscribe(_ =>
            {
                var clampedHour = Mathf.Clamp(clock.Hour.Value, 0, 11);
                var clampedMinute = Mathf.Clamp(clock.Minute.Value, 0, 59);

                // The hour hand moves 30 degrees per hour plus a share for elapsed minutes. At
                // 3:30 that is 3*30 + 30/60*30 = 105 degrees, while the minute hand is at 30*6 =
                // 180.
                var hourAngle = (clampedHour * 360f / 12f) + (clampedMinute / 60f * 30f);
                var minuteAngle = (clampedMinute * 360f / 60f);

                hourAngle -= clock.HourOffset;
                minuteAngle -= clock.MinuteOffset;

                clock.HourHand.localEulerAngles = new Vector3(0, 0, hourAngle);
                clock.MinuteHand.localEulerAngles = new Vector3(0, 0, minuteAngle);
            }).AddTo(Disposer).AddTo(view.Disposer);

        }).AddTo(Disposer);
    }
}
