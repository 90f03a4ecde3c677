/*
 * Gaussian parameters kept as a positional float list: mu, sigma, then optional min and max
 * clamps.
 */
using System.Collections.Generic;
using GameServer;

namespace RandomExtensions {
public class GaussianParams : List<float> {
  public float mu {private set {} get {return this[0];} }
  public float sigma {private set {} get {return this[1];} }
  public float? min {private set {} get {return getValue(ParamOrder._min);} }
  public float? max {private set {} get {return getValue(ParamOrder._max);} }
  
  enum ParamOrder {
    _mu = 0,
    _sigma = 1,
    _min = 2,
    _max = 3
  }
  
  /// <summary>
  /// Returns null when the list is too short for index i, so a two-element list gives null min and
  /// max.
  /// </summary>
  float? getValue(ParamOrder i) {
    float? r = null;
    if (Count > (int)i) {
      r = this[(int)i];
    }
    return r;
  }
}

public class RandomRange<T> {
  public T min, max;
}

} // namespace RandomExtensions
