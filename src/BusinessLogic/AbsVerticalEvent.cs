using System;
using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    /// <summary>
    /// A point event with no waypoint: only the vertical speed of one track breaks a limit, so it
    /// has no distances.
    /// </summary>
    class AbsVerticalEvent : PointEvent
    {
        public AbsVerticalEvent(Track track, int pid, DateTime time, double vertSpeed, double qnh, LimitViolationCollection violations)
            : base(track, null, pid, time, 0, 0, vertSpeed, qnh, violations)
        {
        }

        public void Update(int pid, DateTime time, double vertSpeed, LimitViolationCollection violations)
        {
            base.Update(pid, time, 0, 0, vertSpeed, violations);
        }
    }
}
