using System;
using System.Collections.Generic;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	/// <summary>
	/// Class to store a limit violation for one track
	/// </summary>
	public class LimitViolation
	{
		/// <summary>
		/// Max values for pilot 1
		/// Positive and negative values are stored seperately
		/// </summary>
		double pilot1MaxVertSpeedAscend;
		/// <summary>
		/// Max values for pilot 2
		/// Positive and negative values are stored seperately
		/// </summary>
		double pilot2MaxVertSpeedAscend;
		/// <summary>
		/// Max values for pilot 1
		/// Positive and negative values are stored seperately
		/// </summary>
		double pilot1MaxVertSpeedDescend;
		/// <summary>
		/// Max values for pilot 2
		/// Positive and negative values are stored seperately
		/// </summary>
		double pilot2MaxVertSpeedDescend;

		Limit limit;

		public LimitViolation(Limit limit, double pilot1VertSpeed, double pilot2VertSpeed)
		{
			this.limit = limit;
			pilot1MaxVertSpeedAscend = 0;
			pilot1MaxVertSpeedDescend = 0;
			pilot2MaxVertSpeedAscend = 0;
			pilot2MaxVertSpeedDescend = 0;

			// A speed of exactly 0 leaves both fields for that pilot at 0.
			if (pilot1VertSpeed > 0)
				pilot1MaxVertSpeedAscend = pilot1VertSpeed;
			if (pilot1VertSpeed < 0)
				pilot1MaxVertSpeedDescend = pilot1VertSpeed;
			if (pilot2VertSpeed > 0)
				pilot2MaxVertSpeedAscend = pilot2VertSpeed;
			if (pilot2VertSpeed < 0)
				pilot2MaxVertSpeedDescend = pilot2VertSpeed;
		}

		/// <summary>
		/// Update this violation event with new data.
		/// The maximum values of old and new data will be stored
		/// </summary>
		/// <param name="newData">New data from an analysis (must have same limits).</param>
		public void Update(LimitViolation newData)
		{
			// Limits are compared by reference, so only the same Limit instance is accepted.
			if (newData.limit != limit)
				throw new ArgumentException("Cannot update violation with a violation of a different LimitDefinition");

			// Only the dominant value of newData is merged per pilot, so its other direction is
			// not carried over.
			double v = newData.Pilot1MaxVertSpeed;
			if (v > 0 && pilot1MaxVertSpeedAscend < v)
				pilot1MaxVertSpeedAscend = v;
			if (v < 0 && pilot1MaxVertSpeedDescend > v)
				pilot1MaxVertSpeedDescend = v;
			v = newData.Pilot2MaxVertSpeed;
			if (v > 0 && pilot2MaxVertSpeedAscend < v)
				pilot2MaxVertSpeedAscend = v;
			if (v < 0 && pilot2MaxVertSpeedDescend > v)
				pilot2MaxVertSpeedDescend = v;
		}

		public Limit Limit { get { return limit; } }

		public double Pilot1MaxVertSpeed
		{
			get
			{
				// Returns the value with the larger magnitude and keeps its sign; e.g. ascend 1.5
				// and descend -2.0 give -2.0. On a tie the ascend value wins.
				if (-1 * pilot1MaxVertSpeedDescend > pilot1MaxVertSpeedAscend)
					return pilot1MaxVertSpeedDescend;
				return pilot1MaxVertSpeedAscend;
			}
		}

		public double Pilot2MaxVertSpeed
		{
			get
			{
				if (-1 * pilot2MaxVertSpeedDescend > pilot2MaxVertSpeedAscend)
					return pilot2MaxVertSpeedDescend;
				return pilot2MaxVertSpeedAscend;
			}
		}

		/// <summary>
		/// Calculates penalty points.
		/// </summary>
		/// <param name="speed">Speed of pilot to check</param>
		/// <param name="isUpper">True for upper limit calculation</param>
		/// <param name="isReduced">True to use the reduced penalty definitions if set</param>
		/// <returns>Penalty points</returns>
		public int CalculatePenalty(double speed, bool isUpper, bool isReduced)
		{
			// Reduced definitions are used only when requested and set; otherwise the normal one
			// applies.
			PenaltyDefinition pen = null;
			if (isReduced)
			{
				pen = isUpper ? limit.PenaltyUpperReduced : limit.PenaltyLowerReduced;
			}

			if (pen == null)
				pen = isUpper ? limit.PenaltyUpper : limit.PenaltyLower;

			// mul flips the comparison: the lower limit matches entries with speed >= VertSpeed,
			// the upper one matches speed <= VertSpeed.
			double mul = isUpper ? -1 : 1;
			// -1 signals that no penalty definition is set.
			if (pen == null)
				return -1;
			int resultPoints = 0;
			foreach (PenaltyPoints pp in pen)
			{
				// Among matching entries, a negative point value overrides whatever was found
				// before it; positive values keep the maximum; zero is ignored.
				if (mul * speed >= mul * pp.VertSpeed)
				{
					if (pp.Points < 0)
						resultPoints = pp.Points;
					else if (pp.Points > 0)
						resultPoints = Math.Max(pp.Points, resultPoints);
				}
			}
			return resultPoints;
		}

		public static string FormatViolation(double maxVertspeed, int points)
		{
			if (points >= 0)
				return string.Format("{0:N1} ({1} CP)", maxVertspeed, points);
			else if (points < 0)
				return string.Format("{0:N1} ({1})", maxVertspeed, PenaltyPoints.PointsString(points));
			return string.Format("{0:N1}", maxVertspeed);
		}

		public string Pilot1Violation
		{
			get
			{
				// Pilot 1 is judged against the upper definitions when its speed is below pilot
				// 2's.
				return FormatViolation(this.Pilot1MaxVertSpeed,
					this.CalculatePenalty(this.Pilot1MaxVertSpeed, (Pilot1MaxVertSpeed < Pilot2MaxVertSpeed), false));
			}
		}

		public string Pilot1ViolationReduced
		{
			get
			{
				return FormatViolation(this.Pilot1MaxVertSpeed,
					this.CalculatePenalty(this.Pilot1MaxVertSpeed, (Pilot1MaxVertSpeed < Pilot2MaxVertSpeed), true));
			}
		}

		public string Pilot2Violation
		{
			get
			{

				return FormatViolation(this.Pilot2MaxVertSpeed,
					this.CalculatePenalty(this.Pilot2MaxVertSpeed, (Pilot2MaxVertSpeed < Pilot1MaxVertSpeed), false));
			}
		}

		public string Pilot2ViolationReduced
		{
			get
			{
				return FormatViolation(this.Pilot2MaxVertSpeed,
					this.CalculatePenalty(this.Pilot2MaxVertSpeed, (Pilot2MaxVertSpeed < Pilot1MaxVertSpeed), true));
			}
		}
	}

	/// <summary>
	/// Simple class to store different LimitViolations. Identifier is the corresponting limit.
	/// </summary>
	public class LimitViolationCollection : Dictionary<Limit, LimitViolation>
	{
		/// <summary>
		/// Merges per limit: existing entries keep the maxima, new limits are added as given.
		/// </summary>
		public void Update(LimitViolationCollection newData)
		{
			foreach (Limit l in newData.Keys)
			{
				if (this.ContainsKey(l))
					this[l].Update(newData[l]);
				else
					this.Add(l, newData[l]);
			}
		}
	}
}
