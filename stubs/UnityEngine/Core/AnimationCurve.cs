// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: curves evaluated for real (cubic Hermite between
// keys, clamped outside them).
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys { get => (Keyframe[])m_Curve.Clone(); set => m_Curve = value.OrderBy(k => k.time).ToArray(); }
        public int length => m_Curve.Length;
        public Keyframe this[int index] => m_Curve[index];

        /// <summary>
        /// Always clamps outside the keys and always treats tangents as unweighted; Unity's curve
        /// also honours preWrapMode and postWrapMode (loop, ping-pong) and weighted keys, which
        /// this stub does not have.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Curve.Length == 0) return 0f;
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            var last = m_Curve[m_Curve.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (m_Curve[i + 1].time < time) i++;
            Keyframe a = m_Curve[i], b = m_Curve[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }
}
