/*
 * Limit tables go through an in-memory DataContractSerializer round trip. CompareTo returning 0 is
 * then used as the equality test, both for the copy and for deliberately altered sets.
 */
using System.IO;
using System.Runtime.Serialization;
using Xunit;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace BSA.Tests
{
    /// <summary>
    /// The limit tables as BSA.xml stores them through DataContractSerializer.
    /// </summary>
    public class SettingsContractTests
    {
        private static LimitDefinition CreateLimits()
        {
            var nearmiss = new Limit3d("Limit1", 25, 3, 0);
            nearmiss.PenaltyLower = new PenaltyDefinition { new PenaltyPoints(2.0, 50), new PenaltyPoints(3.0, 100) };
            nearmiss.PenaltyLowerReduced = new PenaltyDefinition { new PenaltyPoints(2.0, -2) };
            nearmiss.PenaltyUpper = new PenaltyDefinition { new PenaltyPoints(-2.0, 100) };
            return new LimitDefinition { nearmiss, new Limit2d("Limit1 Climb", 50, 300, 2, 5), new LimitAbs("Limit4", 8, 10) };
        }

        [Fact]
        public void LimitsWithPenaltiesSurviveARoundTrip()
        {
            LimitDefinition limits = CreateLimits();
            // The serializer is built for LimitDefinition alone. The type check on copy[1] shows
            // that the derived limit types still come back as themselves.
            var serializer = new DataContractSerializer(typeof(LimitDefinition));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, limits);
            // The stream is rewound so that ReadObject starts from the written XML.
            stream.Position = 0;
            var copy = (LimitDefinition)serializer.ReadObject(stream);

            Assert.Equal(0, copy.CompareTo(limits));
            Assert.IsType<Limit2d>(copy[1]);
            Assert.Equal(300, ((Limit2d)copy[1]).DistanceVertical);
            // The -2 warning entry of the reduced table survives the round trip.
            Assert.Equal(-2, copy[0].PenaltyLowerReduced[0].Points);
        }

        [Fact]
        public void ComparisonFindsAnyChangedLimitOrPenalty()
        {
            // Each case alters a fresh set, so exactly one difference is tested at a time.
            LimitDefinition changed = CreateLimits();
            changed[0].PenaltyUpper[0].Points = 200;
            Assert.NotEqual(0, changed.CompareTo(CreateLimits()));

            changed = CreateLimits();
            ((Limit2d)changed[1]).DistanceVertical = 0;
            Assert.NotEqual(0, changed.CompareTo(CreateLimits()));

            changed = CreateLimits();
            // A table that is missing counts as a change, not as equal to one that is present.
            changed[0].PenaltyUpper = null;
            Assert.NotEqual(0, changed.CompareTo(CreateLimits()));

            // Order does not matter.
            changed = CreateLimits();
            // Reversing the order still compares equal, so the comparison does not depend on the
            // position of each limit.
            changed.Reverse();
            Assert.Equal(0, changed.CompareTo(CreateLimits()));
        }
    }
}
