/*
 * A list of limits that also acts as a quick prefilter. It derives the largest horizontal reach,
 * the largest vertical reach and the weakest ascend and descend speed thresholds over its limits,
 * caches them on first use, and lets processors reject a point before running each limit's own
 * Check.
 */
using System;
using System.Collections.Generic;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  public class LimitDefinition : List<Limit>, IComparable<LimitDefinition>
  {
    double minVertSpeedLimitAscend = -1;
    double minVertSpeedLimitDescend = 1;
    double maxDistance2dLimit = -1;
    double maxDistanceAltLimit = -1;
    bool calculatedMinVertSpeed;

    public bool CheckMaxDistance2d(double distance)
    {
      // The maximum is recomputed on every call while it stays at or below 0: an empty list gives
      // double.MinValue, so every distance fails, and a list of only LimitAbs gives 0.
      if (maxDistance2dLimit <= 0)
      {
        double d2dmax = double.MinValue;
        foreach (Limit l in this)
        {
          if (l.Distance2d_max > d2dmax)
          {
            d2dmax = l.Distance2d_max;
          }
        }
        maxDistance2dLimit = d2dmax;
      }
      return distance <= maxDistance2dLimit;
    }

    public bool CheckMaxDistanceAlt(double distance)
    {
      if (maxDistanceAltLimit <= 0)
      {
        double dAltMax = double.MinValue;
        foreach (Limit l in this)
        {
          if (l.DistanceAltitude_max > dAltMax)
          {
            dAltMax = l.DistanceAltitude_max;
          }
        }
        maxDistanceAltLimit = dAltMax;
      }
      return distance <= maxDistanceAltLimit;
    }

    public bool CheckMinVertSpeed(double speed)
    {
      // Computed once; limits added after the first call are not taken into account.
      if (!calculatedMinVertSpeed)
      {
        double minVertSpeedAsc = double.MaxValue;
        double minVertSpeedDesc = double.MinValue;
        foreach (Limit l in this)
        {
          // A limit with VertSpeed 0 counts in both directions. Example: limits -2, -4 and +3 give
          // a descend threshold of -2 and an ascend threshold of 3.
          if (l.VertSpeed <= 0)
          {
            if (l.VertSpeed > minVertSpeedDesc)
            {
              minVertSpeedDesc = l.VertSpeed;
            }
          }
          if (l.VertSpeed >= 0)
          {
            if (l.VertSpeed < minVertSpeedAsc)
            {
              minVertSpeedAsc = l.VertSpeed;
            }
          }
        }
        minVertSpeedLimitAscend = minVertSpeedAsc;
        minVertSpeedLimitDescend = minVertSpeedDesc;
        calculatedMinVertSpeed = true;
      }
      if (speed <= 0)
      {
        if (minVertSpeedLimitDescend > 0) return false;
        // With those thresholds, -1 fails and -2.5 passes; a speed of exactly 0 runs both branches
        // and fails unless some limit has VertSpeed 0.
        if (speed > minVertSpeedLimitDescend) return false; //return false, if too small
      }
      if (speed >= 0)
      {
        if (minVertSpeedLimitAscend < 0) return false;
        if (speed < minVertSpeedLimitAscend) return false; //return false, if too small
      }
      return true;
    }


    public int CompareTo(LimitDefinition other)
    {
      // Equality test only: it returns 0 when the counts match and each limit here has an equal
      // one in other, and -1 otherwise.
      if (this.Count != other.Count) return -1;

      foreach (Limit lim1 in this)
      {
        bool found = false;
        foreach (Limit lim2 in other)
        {
          if (lim1.CompareTo(lim2) == 0)
          {
            found = true;
            break;
          }
        }
        if (!found) return -1;
      }

      return 0;
    }
  }
}
