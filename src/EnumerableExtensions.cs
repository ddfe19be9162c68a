using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
    /// <summary>
    /// Runs action on each item at once, in order, over a copy, so the action may change the
    /// source (a group's entities, a pool) as it goes.
    /// </summary>
    public static void ForEachRun<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source.ToList())
        {
            action(item);
        }
    }

    /// <summary>
    /// The same for a function; what it returns is dropped.
    /// </summary>
    public static void ForEachRun<T, TResult>(this IEnumerable<T> source, Func<T, TResult> func)
    {
        source.ForEachRun(item => { func(item); });
    }
}
