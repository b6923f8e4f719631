/*
 * Random selection and shuffling helpers built on one shared Random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveMex.Sync.Client.Util
{
    public static class EnumerableExtensions
    {
        private static readonly Random Random = new Random();

        public static T PickRandom<T>(this IEnumerable<T> source)
        {
            T[] sourceArray = source.ToArray();
            // Throws IndexOutOfRangeException on an empty source, because Next(0) returns 0.
            return sourceArray[Random.Next(sourceArray.Length)];
        }

        public static IEnumerable<T> PickRandom<T>(this IEnumerable<T> source, int count)
        {
            // Asking for more items than the source holds returns every item, shuffled.
            return source.Shuffle().Take(count);
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            T[] buffer = source.ToArray();

            int count = buffer.Length;
            for (int i = 0; i < count; i++)
            {
                // Fisher-Yates shuffle on a copy: each position takes a random item from itself to
                // the end, so the source is left unchanged.
                int swapIndex = Random.Next(i, count);
                T tempItem = buffer[i];
                buffer[i] = buffer[swapIndex];
                buffer[swapIndex] = tempItem;
            }

            return buffer;
        }
    }
}
