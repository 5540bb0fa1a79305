/*
 * A limit that flags a point lying within a horizontal radius, and optionally within a vertical
 * band, while moving at least as fast as a signed vertical speed; the DataContract attributes let
 * it be serialized alongside the other limit types.
 */
using System.Runtime.Serialization;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  [DataContract(Name = "Limit2d", Namespace = "Zenvator.BalloonLogger.BSA")]
  public class Limit2d : Limit
  {
    [DataMember]
    public double Distance2d { get; set; }
    [DataMember]
    public double DistanceVertical { get; set; }

    public Limit2d(string name, double distance2d, double distanceAlt, double vertSpeed, int durationSeconds) : base(name, vertSpeed, durationSeconds) {
      this.Distance2d = distance2d;
      this.DistanceVertical = distanceAlt;
      // A negative vertical distance is stored as 0, and every member below reads 0 as "no
      // vertical bound".
      if (distanceAlt < 0) DistanceVertical = 0;
    }

    public override string LimitDesc
    {
      get
      {
        if (DistanceVertical <= 0)
        {
          if(DurationSeconds > 0)
            return string.Format("{0:N0}m 2D, {1:N1}m/s (>={2}s)", Distance2d, VertSpeed, DurationSeconds);
          else
            return string.Format("{0:N0}m 2D, {1:N1}m/s", Distance2d, VertSpeed);
        }
        if (DurationSeconds > 0)
          return string.Format("{0:N0}m 2D, {1:N0}m alt., {2:N1}m/s (>={3}s)", Distance2d, DistanceVertical, VertSpeed, DurationSeconds);
        else
          return string.Format("{0:N0}m 2D, {1:N0}m alt., {2:N1}m/s", Distance2d, DistanceVertical, VertSpeed);
      }
    }

    public override double Distance2d_max { get { return Distance2d; } }

    public override double DistanceAltitude_max
    {
      get
      {
        // With no vertical bound the altitude reach is unlimited, so
        // LimitDefinition.CheckMaxDistanceAlt never filters out points on this limit's behalf.
        if (DistanceVertical <= 0) return double.MaxValue;
        else return DistanceVertical;
      }
    }

    public override bool Check(double distance2d, double dAltitude, double vertSpeed)
    {
      if (distance2d > Distance2d) return false;

      // The sign of VertSpeed picks the direction: with -2, a speed of -3 passes and -1 fails;
      // with 0 neither test runs, so any speed passes.
      if (VertSpeed < 0)
      {
        if (vertSpeed > VertSpeed) return false;
      }
      if (VertSpeed > 0)
      {
        if (vertSpeed < VertSpeed) return false;
      }

      if (DistanceVertical > 0)
      {
        if (dAltitude > DistanceVertical) return false;
      }
      return true;
    }

    public override int CompareTo(Limit other)
    {
      // This is an equality test, not an ordering: it returns 0 only for another Limit2d with
      // equal base fields and both distances equal, and -1 for every difference.
      if((other is Limit2d) == false) return -1;
      
      if(base.CompareTo(other) != 0) return -1;

      if(this.Distance2d != ((Limit2d)other).Distance2d) return -1;
      if(this.DistanceVertical != ((Limit2d)other).DistanceVertical) return -1;
      return 0;
    }
  }
}
