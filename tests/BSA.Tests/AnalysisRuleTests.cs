/*
 * Each test feeds one limit or a set of limits values just inside and just outside a threshold.
 * Check takes a horizontal distance, an altitude gap and a vertical speed and reports whether all
 * three fall within the limit. CheckDuration compares a length in seconds with the limit's
 * duration. The LimitDefinition prefilters reduce the whole set to one screen per quantity.
 */
using Xunit;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace BSA.Tests
{
    /// <summary>
    /// The limit rules that each analysis runs every matched point through.
    /// </summary>
    public class AnalysisRuleTests
    {
        [Fact]
        public void NearmissLimitNeedsClosingSpeedInside3dDistance()
        {
            // Here the arguments are a name, a 3D distance of 25 m, a speed threshold of 3 m/s and
            // a duration of 0. In the first case, 20 m across and 10 m up give about 22.4 m, which
            // is inside 25 m, and 3.5 reaches 3. So only the 2.9 m/s case fails, and it fails on
            // speed.
            var limit = new Limit3d("Limit1", 25, 3, 0);
            Assert.True(limit.Check(20, 10, 3.5));
            Assert.False(limit.Check(20, 10, 2.9));
            // 26 m across already exceeds 25 m with no altitude gap, so a fast climb still fails.
            Assert.False(limit.Check(26, 0, 4));
            // 20 m and 20 m give 28 m, outside 25 m.
            Assert.False(limit.Check(20, 20, 4));
        }

        [Fact]
        public void AbsVerticalLimitChecksSpeedInItsSignAlone()
        {
            // Distances of double.MaxValue still pass, so this kind ignores distance. The -9 case
            // fails although its size exceeds 8, because a positive threshold only takes climbs of
            // at least that speed.
            var climb = new LimitAbs("Limit4", 8, 10);
            Assert.True(climb.Check(double.MaxValue, double.MaxValue, 8));
            Assert.False(climb.Check(double.MaxValue, double.MaxValue, 7.9));
            Assert.False(climb.Check(double.MaxValue, double.MaxValue, -9));

            // A negative threshold takes sinks at least that fast: -4 passes, and -2 is too slow.
            var sink = new LimitAbs("Sink", -3, 0);
            Assert.True(sink.Check(0, 0, -4));
            Assert.False(sink.Check(0, 0, -2));
        }

        [Fact]
        public void WaypointLimitChecksAltitudeBandOnlyWhenSet()
        {
            // Arguments: 50 m horizontal, a 300 m altitude band and -3 m/s. A gap of exactly 300
            // passes while 301 fails, so the band is inclusive. The 51 m case fails on distance
            // and the -2 case fails on speed.
            var banded = new Limit2d("Limit1 Descend", 50, 300, -3, 0);
            Assert.True(banded.Check(40, 300, -3));
            Assert.False(banded.Check(40, 301, -3));
            Assert.False(banded.Check(51, 0, -3));
            Assert.False(banded.Check(40, 0, -2));

            // A negative band is stored as none: any altitude gap passes.
            var unbanded = new Limit2d("Open", 50, -1, 0, 0);
            // The -1 band shows up as DistanceVertical 0 and an unbounded DistanceAltitude_max,
            // which is why a 5000 m gap passes.
            Assert.Equal(0, unbanded.DistanceVertical);
            Assert.Equal(double.MaxValue, unbanded.DistanceAltitude_max);
            Assert.True(unbanded.Check(40, 5000, 0));
        }

        [Fact]
        public void LimitDurationPassesWhenReachedOrUnset()
        {
            // With a 10 s duration, 9 s is too short and 10 s counts. A duration of 0 accepts even
            // a zero length.
            Assert.False(new Limit3d("L", 25, 3, 10).CheckDuration(9));
            Assert.True(new Limit3d("L", 25, 3, 10).CheckDuration(10));
            Assert.True(new Limit3d("L", 25, 3, 0).CheckDuration(0));
        }

        [Fact]
        public void PrefilterSpeedUsesSmallestThresholdOfEachSign()
        {
            // Each Limit2d is added through the collection initializer, so the set holds two climb
            // and two descend limits.
            var limits = new LimitDefinition
            {
                new Limit2d("Limit1 Climb", 50, 300, 2, 0),
                new Limit2d("Limit1 Descend", 50, 300, -3, 0),
                new Limit2d("Limit2 Climb", 100, 300, 4, 0),
                new Limit2d("Limit2 Descend", 100, 300, -5, 0),
            };
            // The bar for climbs is 2, the smallest positive threshold. The bar for sinks is -3,
            // the negative threshold nearest zero. The 4 and -5 limits never tighten it.
            Assert.True(limits.CheckMinVertSpeed(2));
            Assert.False(limits.CheckMinVertSpeed(1.9));
            Assert.True(limits.CheckMinVertSpeed(-3));
            Assert.False(limits.CheckMinVertSpeed(-2.9));
        }

        [Fact]
        public void PrefilterSpeedRejectsSinkWhenOnlyClimbLimitsExist()
        {
            // Both thresholds are positive, so any sink is rejected. Climbs need at least 3, the
            // smaller of 3 and 5.
            var limits = new LimitDefinition { new Limit3d("Limit1", 25, 3, 0), new Limit3d("Limit2", 50, 5, 0) };
            Assert.False(limits.CheckMinVertSpeed(-10));
            Assert.True(limits.CheckMinVertSpeed(3));
            Assert.False(limits.CheckMinVertSpeed(2.9));
        }

        [Fact]
        public void PrefilterDistancesUseLargestLimit()
        {
            // The largest distance, 75 m, bounds both the horizontal and the altitude prefilter,
            // and both bounds are inclusive.
            var limits = new LimitDefinition { new Limit3d("Limit1", 25, 3, 0), new Limit3d("Limit3", 75, 8, 0) };
            Assert.True(limits.CheckMaxDistance2d(75));
            Assert.False(limits.CheckMaxDistance2d(75.1));
            Assert.True(limits.CheckMaxDistanceAlt(75));
            Assert.False(limits.CheckMaxDistanceAlt(76));
        }
    }
}
