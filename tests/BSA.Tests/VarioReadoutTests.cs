/*
 * Checks VarioChartHoverReadout, which pairs a time with one nullable vario value per pilot. The
 * tests cover index lookups and the comparison that tells whether a new readout differs from the
 * last one.
 */
using System;
using Xunit;
using Zenvator.BalloonLogger.BSA.View;

namespace BSA.Tests
{
    /// <summary>
    /// The vario readout of the report windows, which is published only when it changes.
    /// </summary>
    public class VarioReadoutTests
    {
        private static readonly DateTime At = new DateTime(2026, 8, 15, 10, 0, 0);

        [Fact]
        public void ReadoutGivesEachPilotsValueAndNoneOutsideItsSeries()
        {
            // A null entry stands for a pilot with no value at that time.
            var readout = new VarioChartHoverReadout(At, new double?[] { 1.5, null });
            Assert.Equal(1.5, readout.ValueAt(0));
            Assert.Null(readout.ValueAt(1));
            // Indexes past either end of the array give null rather than throwing.
            Assert.Null(readout.ValueAt(2));
            Assert.Null(readout.ValueAt(-1));
            Assert.Null(VarioChartHoverReadout.Empty.ValueAt(0));
        }

        [Fact]
        public void ReadoutIsUnchangedOnlyForSameTimeAndValues()
        {
            var readout = new VarioChartHoverReadout(At, new double?[] { 1.5, -0.5 });
            Assert.True(readout.HasSameValues(new VarioChartHoverReadout(At, new double?[] { 1.5, -0.5 })));
            Assert.False(readout.HasSameValues(new VarioChartHoverReadout(At, new double?[] { 1.5, null })));
            Assert.False(readout.HasSameValues(new VarioChartHoverReadout(At.AddSeconds(1), new double?[] { 1.5, -0.5 })));
            // A shorter value array counts as different even where its entries match.
            Assert.False(readout.HasSameValues(new VarioChartHoverReadout(At, new double?[] { 1.5 })));
            Assert.False(readout.HasSameValues(VarioChartHoverReadout.Empty));
            Assert.False(readout.HasSameValues(null));
            // Empty matches a readout that has neither a time nor a value array.
            Assert.True(VarioChartHoverReadout.Empty.HasSameValues(new VarioChartHoverReadout(null, null)));
        }
    }
}
