/*
 * Appends each element of a sequence to an existing collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evritra.SimpleTap.AddonInfo
{
    public static class CollectionHelper
    {
        public static void AddRange<T>(this ICollection<T> destination,
                               IEnumerable<T> source)
        {
            // Items are added in enumeration order through the destination's own Add.
            foreach (T item in source)
            {
                destination.Add(item);
            }
        }
    }
}
