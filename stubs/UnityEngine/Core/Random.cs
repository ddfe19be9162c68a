// Stand-in for Unity's UnityEngine.Random: a seedable xorshift128 generator (InitState, state) computed for real.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { [SerializeField] internal uint s0, s1, s2, s3; }

        static State s = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var st = new State { s0 = (uint)seed };
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }
        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            return s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
        }

        public static void InitState(int seed) => s = Seeded(seed);
        public static State state { get => s; set => s = value; }
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            return (int)(minInclusive + (long)(Next() % (ulong)Math.Abs(span)) * Math.Sign(span));
        }
        public static Vector2 insideUnitCircle
        {
            get { float r = Mathf.Sqrt(value), a = value * 2f * Mathf.PI; return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
        public static Vector3 onUnitSphere
        {
            get { float z = Range(-1f, 1f), a = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
        public static Quaternion rotation
        {
            get
            {
                float u = value, v = value * 2f * Mathf.PI, w = value * 2f * Mathf.PI, a = Mathf.Sqrt(1f - u), b = Mathf.Sqrt(u);
                return new Quaternion(a * Mathf.Sin(v), a * Mathf.Cos(v), b * Mathf.Sin(w), b * Mathf.Cos(w));
            }
        }
    }
}
