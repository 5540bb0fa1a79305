/*
 * A two-pilot event with no message text whose duration check always passes, so duration pruning
 * never removes it.
 */
using System;
using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  class ProximityEvent: TwoPilotEvent
  {
    public ProximityEvent(Track track1, Track track2, int pid1, int pid2, DateTime time, double distance3d, double distance2d, double vertApproachSpeed, double qnh)
      : base(track1, track2, pid1, pid2, time, distance3d, distance2d, vertApproachSpeed, qnh) { }

    public override string EventMessage { get { return ""; } }

    public override bool ValidateLimitDuration() { return true; }
  }
}
