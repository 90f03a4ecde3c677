/*
 * Random number sources built on one abstract base: each subclass supplies NextDouble in [0,1),
 * and the base derives integer ranges, floats, booleans, Gaussian and triangular draws from it.
 * hhRandom keeps all its generator state in a cloneable WHState of three integers, so GetState
 * followed later by SetState rewinds and replays the same sequence. The state also holds the
 * cached second Gaussian value. sysRandom draws from System.Random instead.
 */
using System;

namespace dortelor.tech {
  // ==========
  public abstract class IRandom {
    protected IRandom.State state;

    public IRandom() {}
    public IRandom( int seed ) {}
    public virtual State GetState() { return state.Clone(); }
    public virtual void SetState( State _state ) { state = _state; }
    public abstract double NextDouble();
    public virtual int Next() { return (int)(NextDouble()*Int32.MaxValue); }
    public virtual int Next( int maxValue ) { return (int)(NextDouble()*maxValue); }
    /// <summary>
    /// Yields minValue up to maxValue-1; e.g. Next(1,7) with a draw of 0.99 gives 1+(int)5.94 = 6.
    /// </summary>
    public virtual int Next( int minValue, int maxValue ) { return minValue+(int)((maxValue-minValue)*NextDouble()); }
    public double NextGauss(double mu, double sigma) {
      // Each pass produces two normal values; the sine one is cached in state and returned by the
      // next call without consuming draws.
      double? z = state.nextGauss;
      state.nextGauss = null;
      if( z == null ) {
        double theta = NextDouble()*Math.PI*2.0;
        // 1-NextDouble lies in (0,1], which keeps Log finite.
        double d = Math.Sqrt(-2.0*Math.Log(1.0-NextDouble()));
        z = Math.Cos(theta)*d;
        state.nextGauss = Math.Sin(theta)*d;
      }
      return (mu+z*sigma).Value;
    }
    public float NextGauss(float mu, float sigma) { return (float)NextGauss((double)mu,(double)sigma); }
    public float NextFloat() { return (float)NextDouble(); }
    public float NextFloat(float minValue, float maxValue) { return (float)NextDouble((double)minValue, (double)maxValue); }
    public double NextDouble(double minValue, double maxValue) { return minValue+(maxValue-minValue)*NextDouble(); }
    
    // Adapted from https://en.wikipedia.org/wiki/Triangular_distribution
    public double NextTriangular(double a, double b, double c) {
      double u = NextDouble();
      // Draws below (c-a)/(b-a) fall left of the mode c; e.g. a=0, b=10, c=5, u=0.2 gives sqrt(10)
      // ≈ 3.16.
      if (u < ((c-a)/(b-a))) return (a + Math.Sqrt(u*(b-a)*(c-a)));
      return (b - Math.Sqrt((1.0-u)*(b-a)*(b-c)));
    }
    
    public bool NextBoolean() { return Next(2) > 0; }


    public abstract class State {
      public int[] seed;
      public double? nextGauss;
      public abstract State Clone();
      public abstract void SetSeed(int seed);
    }
  }

  // ==========
  public class sysRandom : IRandom {

    Random rng;

    /// <summary>
    /// Draws come from rng; the WHState here only carries the cached Gaussian value.
    /// </summary>
    public sysRandom() { rng = new Random(); state = new hhRandom.WHState(); }
    public sysRandom( int seed ) { rng = new Random( seed ); state = new hhRandom.WHState(); }
    public override double NextDouble() { return rng.NextDouble(); }
  }
  
  // ==========

public class hhRandom : IRandom {
  
  public hhRandom() : this(Environment.TickCount) { }
  public hhRandom(int _seed) {
    state = new WHState();
    state.SetSeed(_seed);
  }
  
  public class SeedConsts {
    public const int xStart = 30268, yStart = 30306, zStart = 30322;
    public const int xMul = 171, yMul = 172, zMul = 170;
  }
  
  
  public class WHState : State {
    public WHState() { seed = new int[3]; }
    public WHState( int x, int y, int z ) { seed = new int[] { x, y, z }; }
    public override State Clone() {
      return new WHState(){ seed = (int[])(seed.Clone()), nextGauss = nextGauss };
    }
  
    public override void SetSeed(int _seed) {
      _seed = (_seed<0)? _seed*-1 : _seed;
      // The seed is split by successive remainders; e.g. 100000 gives 100000 mod 30268 = 9196,
      // then quotient 3 gives 3, then quotient 0 gives 0.
      Math.DivRem(Math.DivRem(Math.DivRem(_seed, SeedConsts.xStart, out seed[0]), SeedConsts.yStart, out seed[1]), SeedConsts.zStart, out seed[2]);
      // Adding one keeps every component non-zero, so 9196, 3, 0 become 9197, 4, 1; a zero
      // component would stay zero under multiplication.
      seed[0]++; seed[1]++; seed[2]++;
    }
    
    public override string ToString () {
      return seed[0].ToString() + " " + seed[1].ToString() + " " + seed[2].ToString();
    }
  }

  public override double NextDouble () {
    state.seed[0] = SeedConsts.xMul*state.seed[0]%30269;
    state.seed[1] = SeedConsts.yMul*state.seed[1]%30307;
    state.seed[2] = SeedConsts.zMul*state.seed[2]%30323;
    // Summing the three fractions modulo 1.0 keeps the result in [0,1).
    return ((double)state.seed[0]/30269.0+(double)state.seed[1]/30307.0+(double)state.seed[2]/30323.0)%1.0;
  }

}

}
