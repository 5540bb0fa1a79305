/*
 * One Limit3d gets a lower table, a reduced lower table and an upper table. The tests check which
 * table LimitViolation uses for each pilot's speed, which entry it takes, how it formats the
 * result, and how violations merge singly and by collection.
 */
using System;
using Xunit;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace BSA.Tests
{
    public class PenaltyTests
    {
        private static Limit CreateLimit()
        {
            var limit = new Limit3d("Limit1", 25, 3, 0);
            // Each entry pairs a speed threshold with penalty points, listed from the smallest
            // speed up.
            limit.PenaltyLower = new PenaltyDefinition { new PenaltyPoints(2.0, 50), new PenaltyPoints(3.0, 100), new PenaltyPoints(4.0, 300) };
            // An entry of -2 points is shown as a warning, WRN, rather than as points.
            limit.PenaltyLowerReduced = new PenaltyDefinition { new PenaltyPoints(2.0, -2), new PenaltyPoints(3.0, -2), new PenaltyPoints(4.0, 100) };
            limit.PenaltyUpper = new PenaltyDefinition { new PenaltyPoints(-2.0, 100), new PenaltyPoints(-3.0, 200) };
            return limit;
        }

        [Fact]
        public void FasterPilotIsJudgedByLowerTableAndSlowerByUpper()
        {
            // Pilot 1 at 3.5 takes the 3.0 entry of the lower table, 100 points. Pilot 2 at -2.5
            // takes the -2.0 entry of the upper table, also 100. The expected strings use
            // string.Format because N1 follows the current culture.
            var violation = new LimitViolation(CreateLimit(), 3.5, -2.5);
            Assert.Equal(string.Format("{0:N1} (100 CP)", 3.5), violation.Pilot1Violation);
            Assert.Equal(string.Format("{0:N1} (100 CP)", -2.5), violation.Pilot2Violation);
        }

        [Fact]
        public void ReducedTableGivesWarningAndFallsBackWhenUnset()
        {
            var violation = new LimitViolation(CreateLimit(), 3.5, -2.5);
            // Pilot 1 at 3.5 hits the 3.0 entry of the reduced table, which holds -2, so the
            // result is a warning.
            Assert.Equal(string.Format("{0:N1} (WRN)", 3.5), violation.Pilot1ViolationReduced);
            // No reduced upper table: the normal one applies.
            Assert.Equal(string.Format("{0:N1} (100 CP)", -2.5), violation.Pilot2ViolationReduced);
            // 4.5 falls under the 4.0 entry, giving 300 from the normal table. When the third
            // argument is true it gives 100 from the reduced table.
            Assert.Equal(300, violation.CalculatePenalty(4.5, false, false));
            Assert.Equal(100, violation.CalculatePenalty(4.5, false, true));
        }

        [Fact]
        public void SpeedBelowEveryEntryOrMissingTableGivesNoPoints()
        {
            var violation = new LimitViolation(CreateLimit(), 1, 0);
            // 1.5 lies below the first 2.0 entry, so it gives 0 points. A limit with no tables at
            // all gives -1, which PointsString turns into an empty string.
            Assert.Equal(0, violation.CalculatePenalty(1.5, false, false));
            Assert.Equal(-1, new LimitViolation(new LimitAbs("Bare", 8, 0), 9, 0).CalculatePenalty(9, false, false));
            Assert.Equal("", PenaltyPoints.PointsString(-1));
        }

        [Fact]
        public void UpdateKeepsTheLargestSpeedOfEachDirection()
        {
            Limit limit = CreateLimit();
            // For each pilot, the speed of larger size wins whatever its sign: -2 beats 1.5 and 4
            // beats 3.
            var violation = new LimitViolation(limit, 1.5, 4);
            violation.Update(new LimitViolation(limit, -2, 3));
            Assert.Equal(-2, violation.Pilot1MaxVertSpeed);
            Assert.Equal(4, violation.Pilot2MaxVertSpeed);
            // A violation of a different Limit instance is refused even when its values match.
            Assert.Throws<ArgumentException>(() => violation.Update(new LimitViolation(CreateLimit(), 1, 1)));
        }

        [Fact]
        public void CollectionMergeUpdatesKnownLimitsAndAddsNewOnes()
        {
            Limit known = CreateLimit();
            Limit other = new Limit3d("Limit2", 50, 5, 0);
            // The collection is keyed by the Limit object.
            var collection = new LimitViolationCollection { { known, new LimitViolation(known, 3, 0) } };
            collection.Update(new LimitViolationCollection
            {
                { known, new LimitViolation(known, 6, 0) },
                { other, new LimitViolation(other, 5, 0) },
            });
            // The known limit keeps the larger speed, 6 over 3, and the unknown limit is added.
            Assert.Equal(2, collection.Count);
            Assert.Equal(6, collection[known].Pilot1MaxVertSpeed);
            Assert.Equal(5, collection[other].Pilot1MaxVertSpeed);
        }
    }
}
