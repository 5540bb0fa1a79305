/*
 * A limit that flags a point inside a sphere of radius Distance3d while it moves at least as fast
 * as a signed vertical speed; the radius also serves as both the horizontal and the vertical reach
 * for LimitDefinition's prefilters.
 */
using System.Runtime.Serialization;
using System;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  [DataContract(Name = "Limit3d", Namespace = "Zenvator.BalloonLogger.BSA")]
  public class Limit3d : Limit
  {
    [DataMember]
    public double Distance3d { get; set; }

    public Limit3d(string name, double distance3d, double vertSpeed, int durationSeconds) : base(name, vertSpeed, durationSeconds) { 
      this.Distance3d = distance3d;
    }

    public override string LimitDesc
    {
      get
      {
        if (DurationSeconds > 0)
          return string.Format("{0:N0}m 3D, {1:N1}m/s (>={2}s)", Distance3d, VertSpeed, DurationSeconds);
        else
          return string.Format("{0:N0}m 3D, {1:N1}m/s", Distance3d, VertSpeed);
      }
    }
    public override double Distance2d_max { get { return Distance3d; } }

    public override double DistanceAltitude_max { get { return Distance3d; } }

    public override bool Check(double distance2d, double dAltitude, double vertSpeed)
    {
      // Early exit: a horizontal distance already beyond the radius cannot give a 3D distance
      // inside it.
      if (distance2d > Distance3d) return false;

      if (VertSpeed < 0)
      {
        if (vertSpeed > VertSpeed) return false;
      }
      if (VertSpeed > 0)
      {
        if (vertSpeed < VertSpeed) return false;
      }
      
      // Example: 30 m horizontal and 40 m vertical give 50 m, which fails a 45 m radius; squaring
      // makes the sign of dAltitude irrelevant.
      if(Math.Sqrt(distance2d*distance2d + dAltitude*dAltitude) > Distance3d) return false;      
      return true;
    }

    public override int CompareTo(Limit other)
    {
      // As in Limit2d, this tests equality only: it returns 0 for another Limit3d with equal base
      // fields and radius, and -1 otherwise.
      if((other is Limit3d) == false) return -1;

      if(base.CompareTo(other) != 0) return -1;

      if(this.Distance3d != ((Limit3d)other).Distance3d) return -1;
      return 0;
    }

  }
}
