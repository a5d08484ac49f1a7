/*
 * Random pick and in-place Fisher–Yates shuffle for lists, both drawing from
 * UnityEngine.Random.Range, whose integer upper bound is exclusive.
 */
using System.Collections.Generic;

namespace ExtensionMethods
{
    public static class ListExtensions
    {
        public static T GetRandomItem<T>(this List<T> list) => list[UnityEngine.Random.Range(0, list.Count)];

        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The bound is i + 1 so that j can equal i, which leaves that item in place.
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
