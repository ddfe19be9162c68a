// Stand-in for Zenject's collection helper RemoveAllFrom: removes each of the given items from a list.
using System.Collections.Generic;

namespace Zenject
{
    public static class CollectionExtensions
    {
        public static void RemoveAllFrom<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items) list.Remove(item);
        }
    }
}
