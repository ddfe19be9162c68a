// Stand-in for Unity's UnityEngine.Time: the frame clock, advanced by EngineHost.Step with the host's delta time.
namespace UnityEngine
{
    public static class Time
    {
        static float time0, fixedTime0, unscaledTime0, levelLoadTime;
        static bool inFixed;

        public static float time => inFixed ? fixedTime0 : time0;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => unscaledTime0;
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime => fixedTime0;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Returns deltaTime unsmoothed, where Unity averages it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Sums the host's delta times rather than reading the real clock, as Unity does.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime0;
        public static float timeSinceLevelLoad => time0 - levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime0 += dt;
            deltaTime = dt * timeScale;
            time0 += deltaTime;
        }
        internal static void BeginFixed() { inFixed = true; fixedTime0 += fixedDeltaTime; deltaTime = fixedDeltaTime; }
        internal static void EndFixed() { inFixed = false; deltaTime = unscaledDeltaTime * timeScale; }
        internal static void LevelLoaded() => levelLoadTime = time0;
        internal static void Reset()
        {
            time0 = fixedTime0 = unscaledTime0 = levelLoadTime = deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixed = false;
        }
    }
}
