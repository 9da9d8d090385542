using System;
using System.Collections.Generic;

namespace ExtensionMethods
{
    public static class ListExtensions
    {
        static readonly Random random = new Random();

        /// <summary>
        /// Puts the list in a random order in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int k = random.Next(i + 1);
                T value = list[k];
                list[k] = list[i];
                list[i] = value;
            }
        }
    }
}
