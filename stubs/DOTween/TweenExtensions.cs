// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening): the settings, callbacks and
// controls the game uses on tweens and sequences.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        // Null is let through: the camera sets OnKill on its previous sequence, which the first transition has not.
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween { t.onWaypointChange = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
        public static T Play<T>(this T t) where T : Tween { if (!t.killed && !t.completed) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static bool IsPlaying(this Tween t) => t.playing && !t.killed;
        public static bool IsComplete(this Tween t) => t.completed;
    }
}
