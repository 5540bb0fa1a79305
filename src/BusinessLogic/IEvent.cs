/*
 * Describes a detected encounter between two participants: its time span, pressure reference,
 * closest 3D distance, peak vertical speed, a message and a duration check.
 */
using System;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    internal interface IEvent
    {
        DateTime StartTime { get; }
        DateTime EndTime { get;}

        Object Participant1 { get; }
        Object Participant2 { get; }

        double QNH { get; }

        double MinDistance3d { get; }

        double MaxVertSpeed { get; }

        string EventMessage { get; }

        bool ValidateLimitDuration();
    }
}
