// Stand-in for UniRx's Unit and Pair<T>: the value of a stream that carries no data, and the
// previous and current values that Pairwise emits.
using System;

namespace UniRx
{
    [Serializable]
    public struct Unit
    {
    }

    public readonly record struct Pair<T>(T Previous, T Current);
}
