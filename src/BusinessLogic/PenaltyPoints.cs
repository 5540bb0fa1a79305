/*
 * A serializable pair of a vertical speed and a point count, with an equality test and a formatter
 * for point values.
 */
using System;
using System.Runtime.Serialization;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  [DataContract(Name = "PenaltyPoints", Namespace = "Zenvator.BalloonLogger.BSA")]
  public class PenaltyPoints : IComparable<PenaltyPoints>
  {
    [DataMember]
    public double VertSpeed;
    [DataMember]
    public int Points;

    public PenaltyPoints(double vertSpeed, int points)
    {
      this.VertSpeed = vertSpeed;
      this.Points = points;
    }

    public int CompareTo(PenaltyPoints other)
    {
      // Both fields are compared exactly; 0 means equal and -1 means different.
      if (this.VertSpeed != other.VertSpeed) return -1;
      if (this.Points != other.Points) return -1;
      return 0;
    }

    public static string PointsString(int points)
    {
      // -2 prints as "WRN", any other negative value as an empty string, and 0 or more as plain
      // digits.
      if (points == -2) return "WRN";
      if (points < 0) return "";
      return points.ToString();
    }
  }
}
