using System;

using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	/// <summary>
	/// An event between two tracks that covers a run of consecutive matched points; it keeps the
	/// first and last position IDs and times plus the extreme values.
	/// </summary>
	abstract class TwoPilotEvent : IEvent
	{
		Track track1;
		Track track2;
		DateTime startTime;
		DateTime endTime;
		/// <summary>
		/// PositionIDs for the tracks (start of nearmiss)
		/// </summary>
		int startPid1;
		/// <summary>
		/// PositionIDs for the tracks (start of nearmiss)
		/// </summary>
		int startPid2;
		/// <summary>
		/// PositionIDs for the tracks (end of nearmiss)
		/// </summary>
		int endPid1, endPid2;
		double minDistance3d;
		double minDistance2d;
		double maxVertApproachSpeed;
		double qnh;

		public TwoPilotEvent(Track track1, Track track2, int pid1, int pid2, DateTime time, double distance3d, double distance2d, double vertApproachSpeed, double qnh)
		{
			this.track1 = track1;
			this.track2 = track2;
			this.startTime = time;
			this.endTime = time;
			this.startPid1 = pid1;
			this.endPid1 = pid1;
			this.startPid2 = pid2;
			this.endPid2 = pid2;
			this.minDistance3d = distance3d;
			this.minDistance2d = distance2d;
			this.maxVertApproachSpeed = vertApproachSpeed;
			this.qnh = qnh;
		}

		/// <summary>
		/// Extends the event end to the given point and keeps the smallest distances and the
		/// largest approach speed.
		/// </summary>
		public void Update(int pid1, int pid2, DateTime time, double distance3d, double distance2d, double vertApproachSpeed)
		{
			this.endPid1 = pid1;
			this.endPid2 = pid2;
			this.endTime = time;
			if (distance3d < minDistance3d)
				this.minDistance3d = distance3d;
			if (distance2d < minDistance2d)
				this.minDistance2d = distance2d;
			if (vertApproachSpeed > maxVertApproachSpeed)
				this.maxVertApproachSpeed = vertApproachSpeed;
		}

		public DateTime StartTime { get { return startTime; } }
		public DateTime EndTime { get { return endTime; } }
		public Track Track1 { get { return track1; } }
		public Track Track2 { get { return track2; } }
		public int StartPid1 { get { return startPid1; } }
		public int StartPid2 { get { return startPid2; } }
		public int EndPid1 { get { return endPid1; } }
		public int EndPid2 { get { return endPid2; } }
		public double QNH { get { return qnh; } }
		/// <summary>
		/// Nearest distance in 3 dimensions betweent the two objects
		/// </summary>
		public double MinDistance3d { get { return minDistance3d; } }
		/// <summary>
		/// Nearest distance in 2 dimensions betweent the two objects
		/// </summary>
		public double MinDistance2d { get { return minDistance2d; } }
		/// <summary>
		/// Max Convergence Speed betweent the two objects
		/// </summary>
		public double MaxVertSpeed { get { return maxVertApproachSpeed; } }

		public object Participant1 { get { return track1.PilotID; } }
		public object Participant2 { get { return track2.PilotID; } }

		public abstract string EventMessage { get; }
		public abstract bool ValidateLimitDuration();
	}
}
