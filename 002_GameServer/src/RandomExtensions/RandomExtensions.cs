using System;
using System.Collections.Generic;
using GameServer;
using GameServer.Util;
using dortelor.tech;

namespace RandomExtensions {

public static class RandomExtensions {

  // Gaussian (normal) distribution
  public static double Gaussian(this hhRandom r, GaussianParams p) {
    // Clamps rather than redraws, so out-of-range draws land exactly on min or max. If min exceeds
    // max, max wins.
    double u = r.NextGauss(p.mu, p.sigma);
    u = p.min.HasValue? Math.Max(p.min.Value, u) : u;
    u = p.max.HasValue? Math.Min(p.max.Value, u) : u;
    return u;
  }
  
  // randomize the order of list elements
  public static void Shuffle<T>(this hhRandom r, IList<T> list) {
    var n = list.Count;
    // Swaps element i with a random position in 0..i, which may be i itself.
    for (int i = 0; i < n; ++i) {
      int j = r.Next(0, i + 1);
      var t = list[j];
      list[j] = list[i];
      list[i] = t;
    }
  }
  
  // choose one list element at random
  public static T Choice<T>(this hhRandom r, IList<T> sequence) {
    Debug.Assert(sequence.Count > 0);
    // On an empty list the index is 0 and the indexer throws.
    return sequence[r.Next(sequence.Count)];
  }
  
  public static T TakeItem<T>(this hhRandom r, IList<T> sequence) {
    Debug.Assert(sequence.Count > 0);
    int idx = r.Next(sequence.Count);
    T val = sequence[idx];
    // Removes the pick, so the list must be resizable; arrays throw here.
    sequence.RemoveAt(idx);
    return val;
  }

  /// <summary>
  /// Sorted keys with a dummy byte value. Add throws on duplicates, and Min/Max give default when
  /// empty.
  /// </summary>
  public class StubSortedSet<T> : SortedList<T,byte> {

    public new void Add(T value) {
      base.Add(value, (byte)0);
    }

    public new bool Contains(T value) {
      return base.ContainsKey(value);
    }
    
    public T Min {
      get {
        return (base.Count < 1)? default(T) : Keys[0];
      }
    }

    public T Max {
      get {
        return (base.Count < 1)? default(T) : Keys[Keys.Count-1];
      }
    }
         
  }
  
  // redistribute the items in a sequence
  // a = lower bound of first element
  // b = upper bound of last element
  // n = number of elements to return
  public static int[] Permutation(this hhRandom r, int a, int b, int n) {
    var ret = new List<int>();
    var used = new StubSortedSet<int>();
    for (int i = 0; i < n; ++i) {
      // Draws among the b-a+1-i values still free, then steps x past each used value in ascending
      // order to land on an unused one. E.g. a=1, b=5, used {2,4}: a draw of 3 becomes 4, then 5.
      // n must not exceed b-a+1.
      int x = r.Next(a, b+1-i);
      foreach (var j in used) {
        if (x >= j.Key) {
          ++x;
        }
      }
      ret.Add(x);
      used.Add(x);
    }
    return ret.ToArray();
  }
  
  /// <summary>
  /// Values come from 1..b.
  /// </summary>
  public static int[] Permutation(this hhRandom r, int b, int n) {
    return r.Permutation(1, b, n);
  }
  
  // return n randomly chosen elements of a sequence
  public static IList<T> ChooseN<T>(this hhRandom r, IList<T> sequence, int n) {
    // Permutation gives 1-based positions, hence i-1 below, and never repeats a position.
    if (n == 1) return new T[] { r.Choice(sequence) };
    var p = r.Permutation(sequence.Count, n);
    var ret = new List<T>();
    foreach (int i in p) {
      ret.Add(sequence[i-1]);
    }
    return ret;
  }

  // choose from an arbitrary distribution
  // dist = won't check for it, but these values should all be positive and the sum should be > 0 ultimately
  public static IList<K> DiscretePDF<K>(this hhRandom r, List<Tuple<int,K>> dist, int count = 1) {
    // With weights 1 and 3 the total is 4: a draw of 0 picks the first, 1 to 3 the second. Zero
    // weights are never picked. Each of the count draws is independent, so repeats occur.
    int total = 0;
    dist.ForEach(t => { total += t.Item1; });
    var ret = new List<K>();
    for (int j = 0; j < count; ++j) {
      var n = r.Next(0, total);
      int d = 0;
      foreach (var t in dist) {
        d += t.Item1;
        if (n < d) {
          ret.Add(t.Item2);
          break;
        }
      }
    }
    return ret;
  }
  
} // static class RandomExtensions

} // namespace RandomExtensions
