/*
 * Extends a two-pilot event with the limit violations found over its span. Update widens the end
 * point and the extremes through the base class and merges each limit's violation maxima.
 * ValidateLimitDuration then drops every limit whose minimum duration the event's rounded length
 * doesn't reach, and the event survives only if some limit remains.
 */
using System;
using System.Collections.Generic;

using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	/// <summary>
	/// Stores all relevant data of a two pilot event (logged by BalloonLogger logger)
	/// </summary>
	class NearmissEvent : TwoPilotEvent
	{
		public NearmissEvent(Track track1, Track track2, int pid1, int pid2, DateTime time, double distance3d, double distance2d, double vertApproachSpeed, double qnh, LimitViolationCollection violations)
			:base(track1, track2, pid1, pid2, time, distance3d, distance2d, vertApproachSpeed, qnh)
		{
			this.violations = violations;
		}

		public void Update(int pid1, int pid2, DateTime time, double distance3d, double distance2d, double vertApproachSpeed, LimitViolationCollection violations)
		{
			base.Update(pid1, pid2, time, distance3d, distance2d, vertApproachSpeed);
			this.violations.Update(violations);
		}

		public override string EventMessage
		{
			get
			{
				// Keyed by limit name, so the joined message lists names alphabetically, e.g. "A,
				// B".
				SortedList<string, string> l = new SortedList<string, string>();
				foreach (Limit li in violations.Keys)
					l.Add(li.Name, li.Name);
				return string.Join(", ", l.Values);
			}
		}

		private LimitViolationCollection violations;
		public LimitViolationCollection Violations
		{
			get
			{
				return violations;
			}
		}

		/// <summary>
		/// Validate limit duration.
		/// </summary>
		/// <returns>Returns true if any violation event is left after duraction check.</returns>
		public override bool ValidateLimitDuration()
		{
			// Event length in whole seconds, rounded: a span of 4.6 seconds gives 5, and a
			// single-point event gives 0, so only limits without a minimum survive it.
			int duration = (int)Math.Round((this.EndTime - this.StartTime).TotalSeconds);

			// Limits are gathered first and removed afterwards because removing from the
			// dictionary while enumerating its Keys would invalidate the enumerator.
			List<Limit> removeLimits = new List<Limit>();
			foreach (Limit l in this.violations.Keys)
			{
				if (!l.CheckDuration(duration))
					removeLimits.Add(l);
			}

			foreach (Limit l in removeLimits)
			{
				this.violations.Remove(l);
			}

			return this.violations.Count > 0;
		}
	}
}
