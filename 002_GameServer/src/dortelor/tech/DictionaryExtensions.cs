/*
 * Dictionary lookup helpers that return defaults or create missing values, plus hhDictionary and
 * hhSortedDictionary, which rethrow missing-key and duplicate-key errors with the key in the
 * message, and debugger proxies that show contents as a flat array. The wrappers hide the base
 * indexer and Add with `new`, so the key-carrying exceptions appear only when the variable's
 * static type is the hh class; calls made through Dictionary, SortedDictionary or IDictionary
 * reach the base members and throw the plain exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameServer;
using GameServer.Util;
using dortelor.tech;
using System.Diagnostics;

namespace dortelor.tech {

public static class DictionaryExtensions {
  
  // return an item, but if it doesn't exist, try to create it and add it to the dictionary
  public static TValue getOrCreate<TKey,TValue>(this IDictionary<TKey,TValue> d, TKey k) where TValue : new()  {
    TValue r = default(TValue);
    // On a miss, a new TValue() is stored under k, so later calls return that same instance; for
    // reference types the caller can then fill it in place.
    if (!d.TryGetValue(k, out r)) {
      r = new TValue();
      d[k] = r;
    }
    return r;
  }
  
  // won't give descriptive hhKeyNotFoundException
  public static TValue get<TKey,TValue>(this Dictionary<TKey,TValue> d, TKey k, TValue defaultValue = default(TValue))
    where TValue : new() {
    TValue r = defaultValue;
    // TryGetValue sets r to default on a miss, so this line puts the caller's default back; e.g.
    // get(k, 5) on an int dictionary without k returns 5, not 0.
    if (!d.TryGetValue(k, out r)) r = defaultValue;
    return r;
  }
  
  public static TValue getValue<TKey,TValue>(this Dictionary<TKey,TValue> d, TKey k) {
    TValue r = default(TValue);
    // A null dictionary or a missing key both give default(TValue) instead of throwing.
    if (d != null) {
      d.TryGetValue(k, out r);
    }
    return r;
  }
  
  public static TValue get<TKey,TValue>(this SortedDictionary<TKey,TValue> d, TKey k, TValue defaultValue = default(TValue))
    where TValue : new() {
    TValue r = defaultValue;
    // Same default-restoring step as the Dictionary overload.
    if (!d.TryGetValue(k, out r)) r = defaultValue;
    return r;
  }
  
  public static TValue getValue<TKey,TValue>(this SortedDictionary<TKey,TValue> d, TKey k) {
    TValue r = default(TValue);
    if (d != null) {
      d.TryGetValue(k, out r);
    }
    return r;
  }
}

// This class is a proxy for the collection which allows us to still customize displaying content. The DebuggerDisplay applies to this class.
internal sealed class hhCollectionDebuggerView<T> {
  readonly ICollection<T> c;
  public hhCollectionDebuggerView(ICollection<T> col) { c = col; }
  [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
  public T[] Items {
    get {
      // Builds a snapshot with CopyTo; RootHidden makes the debugger list the elements directly
      // under the collection.
      T[] items = new T[c.Count];
      c.CopyTo(items, 0);
      return items;
    }
  }
}

// This is a proxy for the KeyValuePair<TKey, TValue>[] collection type which allows the items to expand in a flat manner (i.e. without the "Raw View"). The DebuggerTypeProxy applies to this type.
internal sealed class hhCollectionDebuggerView<T, U> {
  readonly ICollection<KeyValuePair<T, U>> c;
  public hhCollectionDebuggerView(ICollection<KeyValuePair<T, U>> col) { c = col; }
  [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
  public KeyValuePair<T, U>[] Items {
    get {
      KeyValuePair<T, U>[] items = new KeyValuePair<T, U>[c.Count];
      c.CopyTo(items, 0);
      return items;
    }
  }
}

public class hhArgumentException<TKey> : ArgumentException {
    public TKey Key { get; private set; }
    /// <summary>
    /// The message is prefixed with the key, e.g. "Key='42'.  " followed by the original text; only
    /// the original's InnerException is kept as the inner exception.
    /// </summary>
    public hhArgumentException (TKey key, ArgumentException ex)
        : base("Key='" + key.ToString() + "'.  " + ex.Message, ex.InnerException)
      { Key = key; }
}

public class hhKeyNotFoundException<TKey> : KeyNotFoundException {
    public TKey Key { get; private set; }
    public hhKeyNotFoundException (TKey key, KeyNotFoundException ex)
        : base("Key='" + key.ToString() + "'.  " + ex.Message, ex.InnerException)
      { Key = key; }
}

[DebuggerDisplay("Count = {Count}")]
[DebuggerTypeProxy(typeof(hhCollectionDebuggerView<,>))]
public class hhDictionary<
   TKey, TVal
  > : Dictionary<TKey, TVal> {

  public hhDictionary():base(){}

  /// <summary>
  /// The getter turns a missing key into hhKeyNotFoundException; the setter adds or overwrites
  /// without raising either wrapper.
  /// </summary>
  public new TVal this[TKey key] {
    get {
      try {
        return base[key];
      } catch(KeyNotFoundException ex) {
        throw new hhKeyNotFoundException<TKey>(key, ex);
      }
    }
    set {
      base[key] = value;
    }
  }
  
  /// <summary>
  /// A duplicate key surfaces as hhArgumentException carrying that key.
  /// </summary>
  public new void Add(TKey key, TVal value) {
    try {
      base.Add(key, value);
    } catch (ArgumentException ex) {
      throw new hhArgumentException<TKey>(key, ex);
    }
  }
} // class hhDict<,>


[DebuggerDisplay("Count = {Count}")]
[DebuggerTypeProxy(typeof(hhCollectionDebuggerView<,>))]
public class hhSortedDictionary<
   TKey, TVal
  > : SortedDictionary<TKey, TVal> {

  public hhSortedDictionary():base(){}
  /// <summary>
  /// Copies every entry of source into the sorted structure.
  /// </summary>
  public hhSortedDictionary(IDictionary<TKey, TVal> source):base(source){}

  public new TVal this[TKey key] {
    get {
      try {
        return base[key];
      } catch(KeyNotFoundException ex) {
        throw new hhKeyNotFoundException<TKey>(key, ex);
      }
    }
    set {
      base[key] = value;
    }
  }
  
  public new void Add(TKey key, TVal value) {
    try {
      base.Add(key, value);
    } catch (ArgumentException ex) {
      throw new hhArgumentException<TKey>(key, ex);
    }
  }
} // class hhSortedDictionary<,>

} // namespace dortelor.tech
