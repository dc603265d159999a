using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.Utilities
{
    public static class Helper
    {
        /// <summary>
        /// Both ends can be returned.
        /// </summary>
        public static float RandomRange(float min, float max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// The maximum is excluded, so a list's count can be passed as it is.
        /// </summary>
        public static int RandomRange(int min, int max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// Returns default for an empty list.
        /// </summary>
        public static T GetRandomObjectFromList<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }

            return list[RandomRange(0, list.Count)];
        }
    }
}
