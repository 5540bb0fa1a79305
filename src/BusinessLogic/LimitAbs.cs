/*
 * A limit on vertical speed alone, with no distance part, so it can be checked point by point on a
 * single track.
 */
using System.Runtime.Serialization;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  [DataContract(Name = "LimitAbs", Namespace = "Zenvator.BalloonLogger.BSA")]
  public class LimitAbs : Limit
  {
    public LimitAbs(string name, double vertSpeed, int durationSeconds) : base(name, vertSpeed, durationSeconds) { }

    public override string LimitDesc
    {
      get
      {
        if (DurationSeconds > 0)
          return string.Format("{1}{0:N1}m/s abs (>={2}s)", VertSpeed, VertSpeed < 0 ? "" : "+", DurationSeconds);
        else
          return string.Format("{1}{0:N1}m/s abs", VertSpeed, VertSpeed < 0 ? "" : "+");
      }
    }

    /// <summary>
    /// Both reaches are 0, so a definition made only of these limits has cached maxima of 0.
    /// </summary>
    public override double Distance2d_max { get { return 0; } }

    public override double DistanceAltitude_max { get { return 0; } }

    /// <summary>
    /// Distances are ignored, so callers that pass double.MaxValue for both, as
    /// AbsVerticalTrackProcessor does, still get a verdict based on speed alone.
    /// </summary>
    public override bool Check(double distance2d, double dAltitude, double vertSpeed)
    {
      if (VertSpeed < 0)
      {
        if (vertSpeed > VertSpeed) return false;
      }
      if (VertSpeed > 0)
      {
        if (vertSpeed < VertSpeed) return false;
      }
      return true;
    }
  }
}
