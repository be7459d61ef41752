/*
 * Shuffles in place with Fisher–Yates, and Grab shuffles a copy and takes its first count
 * elements. A count larger than the collection returns all of it. Duplicate values in the source
 * can come back more than once.
 */
using System.Collections.Generic;
using System.Linq;

namespace LycansNewRoles
{
    /// <summary>Random picks from collections.</summary>
    public static class CollectionsUtil
    {
        /// <summary>Takes up to count distinct elements at random.</summary>
        public static List<T> Grab<T>(this IEnumerable<T> source, int count = 1)
        {
            List<T> pool = source.ToList();
            pool.Shuffle();
            return pool.Take(count).ToList();
        }

        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Range's integer form leaves out its maximum, so i + 1 lets an element stay where
                // it is.
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
