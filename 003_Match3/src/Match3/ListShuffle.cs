using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Shuffles a list in place with the given random source (Fisher-Yates), so a seeded source
    /// gives the same order again.
    /// </summary>
    public static class ListShuffle
    {
        public static void Shuffle<T>(IList<T> list, System.Random rng)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
