/*
 * Events are built on empty Track objects, grown with Update calls at later times, and then
 * checked for the extremes they keep, their span, and the limits that survive
 * ValidateLimitDuration. Limit violations come from a helper, so only which limits appear matters.
 */
using System;
using Xunit;
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.LoggerFileLib;

namespace BSA.Tests
{
    public class EventTests
    {
        private static readonly DateTime Start = new DateTime(2026, 8, 15, 10, 0, 0);

        /// <summary>
        /// Every limit gets a violation with speeds 4 and -1, and each limit is the key of its own
        /// entry.
        /// </summary>
        private static LimitViolationCollection Violations(params Limit[] limits)
        {
            var collection = new LimitViolationCollection();
            foreach (Limit limit in limits)
            {
                collection.Add(limit, new LimitViolation(limit, 4, -1));
            }
            return collection;
        }

        [Fact]
        public void NearmissEventDropsLimitsItDidNotLastLongEnoughFor()
        {
            Limit instant = new Limit3d("Limit2", 50, 5, 0);
            Limit lasting = new Limit3d("Limit1", 25, 3, 10);
            // 30 and 20 are the distances at the start and 4 is the vertical speed. This is
            // inferred from the ProximityEvent test, where the same positions feed MinDistance3d,
            // MinDistance2d and MaxVertSpeed.
            var ev = new NearmissEvent(new Track(), new Track(), 1, 1, Start, 30, 20, 4, 1013, Violations(lasting, instant));
            // Before validation the message lists both limits.
            Assert.Equal("Limit1, Limit2", ev.EventMessage);

            // The update ends the event 5 s after the start. Validation then drops Limit1, which
            // needs 10 s, and keeps Limit2, which needs none. It returns true because one limit
            // remains.
            ev.Update(6, 6, Start.AddSeconds(5), 40, 30, 5, Violations(lasting));
            Assert.True(ev.ValidateLimitDuration());
            Assert.Equal("Limit2", ev.EventMessage);

            // With the 10 s limit alone, a zero-length event has nothing left and fails.
            var shortEvent = new NearmissEvent(new Track(), new Track(), 1, 1, Start, 30, 20, 4, 1013, Violations(lasting));
            Assert.False(shortEvent.ValidateLimitDuration());
        }

        [Fact]
        public void TwoPilotEventUpdateKeepsTheExtremesAndMovesTheEnd()
        {
            var ev = new ProximityEvent(new Track(), new Track(), 1, 2, Start, 30, 20, 1, 1013);
            ev.Update(3, 4, Start.AddSeconds(2), 10, 8, 3);
            ev.Update(5, 6, Start.AddSeconds(4), 40, 35, -1);
            // Minima come from 30, 10 and 40, and from 20, 8 and 35. The speed maximum comes from
            // 1, 3 and -1. The start stays fixed, while the end time and the end position ids come
            // from the last update.
            Assert.Equal(10, ev.MinDistance3d);
            Assert.Equal(8, ev.MinDistance2d);
            Assert.Equal(3, ev.MaxVertSpeed);
            Assert.Equal(Start, ev.StartTime);
            Assert.Equal(Start.AddSeconds(4), ev.EndTime);
            Assert.Equal(5, ev.EndPid1);
            Assert.Equal(6, ev.EndPid2);
        }

        [Fact]
        public void ProximityEventIsKeptWhateverItsLength()
        {
            // This event has no limits, so it passes validation at zero length and its message is
            // empty.
            var ev = new ProximityEvent(new Track(), new Track(), 1, 1, Start, 30, 20, 1, 1013);
            Assert.True(ev.ValidateLimitDuration());
            Assert.Equal("", ev.EventMessage);
        }

        [Fact]
        public void AbsVerticalEventKeepsLargestSpeedAndNeedsLimitDuration()
        {
            Limit limit = new LimitAbs("Limit4", 8, 10);
            // The limit needs 8 m/s held for 10 s. An update 9 s later raises MaxVertSpeed to 9.5
            // but leaves the event too short.
            var ev = new AbsVerticalEvent(new Track(), 1, Start, 8.5, 1013, Violations(limit));
            ev.Update(2, Start.AddSeconds(9), 9.5, Violations(limit));
            Assert.Equal(9.5, ev.MaxVertSpeed);
            // The participant name of an empty Track is expected to be an empty string.
            Assert.Equal("", ev.Participant1);
            Assert.False(ev.ValidateLimitDuration());

            ev = new AbsVerticalEvent(new Track(), 1, Start, 8.5, 1013, Violations(limit));
            // Reaching exactly 10 s passes validation and names the limit in the message.
            ev.Update(11, Start.AddSeconds(10), 8.1, Violations(limit));
            Assert.True(ev.ValidateLimitDuration());
            Assert.Equal("Limit4", ev.EventMessage);
        }
    }
}
