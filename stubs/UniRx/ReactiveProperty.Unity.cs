// Stand-in for UniRx's reactive properties of engine types and its inspector range attribute (an
// editor hint only; the value is not clamped).
using System;
using UnityEngine;

namespace UniRx
{
    [Serializable] public class Vector2ReactiveProperty : ReactiveProperty<Vector2> { public Vector2ReactiveProperty() { } public Vector2ReactiveProperty(Vector2 initialValue) : base(initialValue) { } }
    [Serializable] public class Vector3ReactiveProperty : ReactiveProperty<Vector3> { public Vector3ReactiveProperty() { } public Vector3ReactiveProperty(Vector3 initialValue) : base(initialValue) { } }
    [Serializable] public class ColorReactiveProperty : ReactiveProperty<Color> { public ColorReactiveProperty() { } public ColorReactiveProperty(Color initialValue) : base(initialValue) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeReactivePropertyAttribute : PropertyAttribute
    {
        public RangeReactivePropertyAttribute(float min, float max)
        {
        }
    }
}
