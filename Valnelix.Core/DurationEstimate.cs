/*
 * Keeps timing samples for repeated work and estimates how long the remaining items will take.
 * Each live estimate sits in a shared static list so that Total can sum them all.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Core
{
    public class DurationEstimate {

        internal int count;
        internal int duration;
        internal DateTime LastTimeStamp;
        internal int _total; 

////////////////////////////////////////////////////////////////////////////////////////////////////
    private static List<DurationEstimate> _durationEstimates = new List<DurationEstimate>();
    /// <summary>
    /// Set only as a side effect of reading Total, to the summed counts of all registered
    /// estimates.
    /// </summary>
    public static int Count = 0;
    public static int Total {
      get {
        int total = 0; int count = 0;
        lock(_durationEstimates){
          foreach(DurationEstimate est in _durationEstimates){
            total += est.duration;
            count += est.count;
          }
        }
        Count = count;
        return total;
      }
    }
    internal List<int> _durations = new List<int>();

////////////////////////////////////////////////////////////////////////////////////////////////////
    internal DurationEstimate(int cnt, int msec){
      count = cnt;
      // The first estimate is items times per-item time; e.g. 10 items at 50 ms give 500 ms.
      duration = (cnt*msec);
      LastTimeStamp = DateTime.Now;
      _durations.Add(msec);
      while (_durations.Count > 200)
        _durations.RemoveAt(0);
      lock(_durationEstimates)
        _durationEstimates.Add(this);
      // The shared list keeps at most 200 estimates and drops the oldest first.
      while (_durationEstimates.Count > 200)
        _durationEstimates.RemoveAt(0);
    }

    internal void Update(int cnt){
      // The time since the last call becomes one sample. E.g. samples 50 and 70 average 60, so 4
      // remaining items give 240 ms.
      int msecs = (int)(DateTime.Now.Subtract(LastTimeStamp).TotalMilliseconds);
      _durations.Add(msecs);
      while (_durations.Count > 200)
        _durations.RemoveAt(0);
      count = cnt;
      duration = (count*Average);
      LastTimeStamp = DateTime.Now; 
    }

    internal int Average {
      get {
        int total = 0;
        foreach (int msecs in _durations){
          total += msecs;
        }
        _total = total;
        // Returns 0 before dividing when the sum is zero or less, so an empty sample list never
        // divides by zero.
        if (total <= 0)
          return 0;
        return total/_durations.Count;
      }
    }

    /// <summary>
    /// Removes the estimate from Total and returns its last average before dropping the samples.
    /// </summary>
    internal int Clear(){
      lock (_durationEstimates)
        _durationEstimates.Remove(this);
      int total = Average;
      _durations.Clear();
      return total;
    }
  }
}
