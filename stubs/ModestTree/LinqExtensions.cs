// Stand-in for ModestTree's LINQ helpers: IsEmpty.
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
    }
}
