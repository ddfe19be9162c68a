// Stand-in for ModestTree's LINQ helpers: IsEmpty, ForEach.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
