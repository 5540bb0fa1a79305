using System;
using System.Collections.Generic;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    /// <summary>
    /// BSA event that is only dependent on waypoint and track
    /// </summary>
    class PointEvent : IEvent
    {
        /// <summary>
        /// Event for one track and one waypoint spanning consecutive violating points; fields hold
        /// extremes seen over the span.
        /// </summary>
        protected Track track; //track, where event took place
        protected Waypoint waypoint; //waypoint, which is infringed
        protected DateTime startTime; //start time of event
        protected DateTime endTime; //end time of event
        protected int startPid; //start pid of event
        protected int endPid; //end pid of event

        protected double minDistance3d; //the minimum distance in event
        protected double minDistance2d; //the m inimum 2D distance in event
        protected double maxVertSpeedDescend; //the maximum descend speed in event
        protected double maxVertSpeedAscend; //the maximum ascend speed in event
        protected double qnh; //the qnh, taken from settings
        protected LimitViolationCollection violations;

        public PointEvent(Track track, Waypoint waypoint, int pid, DateTime time, double distance3d, double distance2d, double vertSpeed, double qnh, LimitViolationCollection violations)
        {
            this.track = track;
            this.waypoint = waypoint;
            this.startTime = time;
            this.endTime = time;
            this.startPid = pid;
            this.endPid = pid;
            this.minDistance3d = distance3d;
            this.minDistance2d = distance2d;
            // Ascend and descend maxima start at zero and only take speeds of their own sign.
            this.maxVertSpeedAscend = 0;
            this.maxVertSpeedDescend = 0;
            if (vertSpeed > 0) maxVertSpeedAscend = vertSpeed;
            if (vertSpeed < 0) maxVertSpeedDescend = vertSpeed;

            this.qnh = qnh;
            this.violations = violations;
        }

        /// <summary>
        /// To be used while in an event: update the event with new point
        /// </summary>
        public virtual void Update(int pid, DateTime time, double distance3d, double distance2d, double vertSpeed, LimitViolationCollection violations)
        {
            endPid = pid;
            endTime = time;

            if (distance3d < minDistance3d) minDistance3d = distance3d;
            if (distance2d < minDistance2d) minDistance2d = distance2d;
            if (vertSpeed > 0 && maxVertSpeedAscend < vertSpeed) maxVertSpeedAscend = vertSpeed;
            if (vertSpeed < 0 && maxVertSpeedDescend > vertSpeed) maxVertSpeedDescend = vertSpeed;
            // Merges the new point's violations into the collection handed in at creation, which
            // this event then owns.
            this.violations.Update(violations);
        }

        public DateTime StartTime { get { return startTime; } }
        public DateTime EndTime { get { return endTime; } }
        public Track Track { get { return track; } }
        public Waypoint Waypoint { get { return waypoint; } }
        public int StartPid { get { return startPid; } }
        public int EndPid { get { return endPid; } }
        public double QNH { get { return qnh; } }
        public double MinDistance3d { get { return minDistance3d; } }
        public double MinDistance2d { get { return minDistance2d; } }
        public double MaxVertSpeedAscend { get { return maxVertSpeedAscend; } }
        public double MaxVertSpeedDescend { get { return maxVertSpeedDescend; } }

        /// <summary>
        /// Returns the signed speed with larger magnitude; e.g. ascend 2 and descend -3 gives -3,
        /// and a tie favours ascend.
        /// </summary>
        public double MaxVertSpeed { get { if (-1 * maxVertSpeedDescend > maxVertSpeedAscend) return maxVertSpeedDescend; return maxVertSpeedAscend; } }

        public string EventMessage
        {
            get
            {
                // SortedList sorts names alphabetically and throws if two limits share a name.
                SortedList<string, string> l = new SortedList<string, string>();
                foreach (Limit lim in violations.Keys)
                {
                    l.Add(lim.Name, lim.Name);
                }
                return string.Join(", ", l.Values);
            }
        }

        public LimitViolationCollection Violations { get { return violations; } }

        public object Participant1 { get { if (waypoint != null) return waypoint.Name; else return ""; } }

        public object Participant2 { get { return track.PilotID; } }

        /// <summary>
        /// Is true, when event has exceeded minimum duration for at least one of the limits. Limits with too short duration will be removed from the event
        /// </summary>
        /// <returns></returns>
        public bool ValidateLimitDuration()
        {
            // Duration is rounded to whole seconds, so a single-point event has duration 0.
            int duration = (int)(Math.Round(endTime.Subtract(startTime).TotalSeconds));
            List<Limit> remove = new List<Limit>();

            foreach (Limit lim in violations.Keys)
            {
                if (!lim.CheckDuration(duration))
                {
                    remove.Add(lim);
                    continue;
                }
            }

            // Removal happens in a second pass because the key collection cannot change while it
            // is enumerated.
            foreach (Limit lim in remove)//remove limits with insufficient violation duration
            {
                violations.Remove(lim);
            }

            return violations.Count > 0;//still there exists some violation that is long enough
        }
    }
}
