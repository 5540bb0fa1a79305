/*
 * Defines the serializable base for limits: each limit holds a name, a vertical speed, a minimum
 * duration and up to four penalty definitions, while subclasses supply the distance maxima, the
 * check itself and the description. CheckDuration decides whether a violation lasted long enough
 * to count, and CompareTo reports only whether two limits match.
 */
using System;
using System.Runtime.Serialization;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	/// <summary>
	/// Basis class for Limits (with or without distances)
	/// </summary>
	[DataContract(Name = "Limit", Namespace = "Zenvator.BalloonLogger.BSA")]
	[KnownType(typeof(Limit3d))]
	[KnownType(typeof(Limit2d))]
	[KnownType(typeof(LimitAbs))]
	public abstract class Limit : IComparable<Limit>
	{
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public double VertSpeed { get; set; }
		/// <summary>
		/// Minimum duration in seconds where the violations are beginning to count. Violations below this duration will be ignored.
		/// </summary>
		[DataMember]
		public int DurationSeconds { get; set; }

		[DataMember]
		public PenaltyDefinition PenaltyLower { get; set; }
		[DataMember]
		public PenaltyDefinition PenaltyUpper { get; set; }
		[DataMember]
		public PenaltyDefinition PenaltyLowerReduced { get; set; }
		[DataMember]
		public PenaltyDefinition PenaltyUpperReduced { get; set; }

		public Limit(string name, double vertSpeed, int durationSeconds)
		{
			Name = name;
			VertSpeed = vertSpeed;
			DurationSeconds = durationSeconds;
		}

		/// <summary>
		/// A DurationSeconds of zero or less means no minimum, so every duration passes; otherwise
		/// a value of 5 rejects a 3-second violation and accepts a 5-second one.
		/// </summary>
		public bool CheckDuration(int durationSeconds)
		{
			if (DurationSeconds <= 0)   // No limit set
				return true;
			if (DurationSeconds > durationSeconds)
				return false;
			return true;
		}

		public abstract double Distance2d_max { get; }
		public abstract double DistanceAltitude_max { get; }

		public abstract bool Check(double distance2d, double dAltitude, double vertSpeed);

		public abstract string LimitDesc { get; }

		/// <summary>
		/// Produces e.g. "Name (desc)" using the subclass's LimitDesc.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, LimitDesc);
		}

		/// <summary>
		/// Returns 0 only when name, vertical speed, duration and the lower and upper penalty
		/// definitions all match; any difference yields -1 and never 1, so the result signals
		/// equality rather than order.
		/// </summary>
		public virtual int CompareTo(Limit other)
		{
			if (this.Name != other.Name)
				return -1;
			if (this.VertSpeed != other.VertSpeed)
				return -1;
			if (this.DurationSeconds != other.DurationSeconds)
				return -1;

			// When this side's definition is null, the limits match only if the other side is null
			// too.
			if(this.PenaltyLower != null)
			{
				if (this.PenaltyLower.CompareTo(other.PenaltyLower) != 0)
					return -1;
			}
			else if (other.PenaltyLower != null)
				return -1;
			if (this.PenaltyUpper != null)
			{
				if (this.PenaltyUpper.CompareTo(other.PenaltyUpper) != 0)
					return -1;
			}
			else if (other.PenaltyUpper != null)
				return -1;
			
			return 0;
		}
	}
}
