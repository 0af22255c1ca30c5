using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Random choices drawn from UnityEngine.Random, so reseeding it repeats them.
/// </summary>
public class RNG
{
    public static readonly RNG Instance = new RNG();

    /// <summary>
    /// min inclusive, max exclusive.
    /// </summary>
    public int Next(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static T SelectOne<T>(IEnumerable<T> items)
    {
        return items.FromArray();
    }
}

public static class RandomEx
{
    /// <summary>
    /// One element at random; the default value when there are none.
    /// </summary>
    public static T FromArray<T>(this IEnumerable<T> items)
    {
        IList<T> list = items as IList<T> ?? items.ToList();
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static void Shuffle<T>(this List<T> list)
    {
        Shuffle(RNG.Instance, list);
    }

    public static void Shuffle<T>(RNG rng, List<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = rng.Next(0, i + 1);
            T t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
    }
}
