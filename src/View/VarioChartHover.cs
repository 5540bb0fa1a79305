/*
 * Turns the chart trackball's current points into a readout of the hovered time plus one nullable
 * value per attached series, and hands it to a callback only when it differs from the last one
 * handed over. Attach adds the series to the trackball and sends trackball changes and mouse moves
 * through one background-priority dispatcher call, so a burst of events produces a single read.
 * Leaving the chart sends the empty readout at once. The last published readout and the queued
 * flag are locals captured and shared by all the handlers.
 */
using System;
using System.Windows;
using Visiblox.Charts;

namespace Zenvator.BalloonLogger.BSA.View
{
    internal sealed class VarioChartHoverReadout
    {
        /// <summary>
        /// Has no time and no values, so it matches any readout with a null time and zero values.
        /// </summary>
        public static readonly VarioChartHoverReadout Empty = new VarioChartHoverReadout(null, new double?[0]);
        private readonly double?[] values;

        public VarioChartHoverReadout(DateTime? time, double?[] values)
        {
            Time = time;
            // A null array becomes empty, so ValueAt and HasSameValues need no null checks.
            this.values = values ?? new double?[0];
        }

        public DateTime? Time { get; private set; }

        public double? ValueAt(int index)
        {
            // An index out of range reads as null, like a series with no point; index 3 on a
            // two-value readout gives null.
            if (index < 0 || index >= values.Length) return null;
            return values[index];
        }

        public bool HasSameValues(VarioChartHoverReadout other)
        {
            if (other == null) return false;
            if (Time != other.Time || values.Length != other.values.Length) return false;

            for (int i = 0; i < values.Length; i++)
            {
                if (!Nullable.Equals(values[i], other.values[i])) return false;
            }
            return true;
        }
    }

    internal static class VarioChartHover
    {
        public static void Attach(Chart chart, TrackballBehaviour trackball, Action<VarioChartHoverReadout> onReadoutChanged, params IChartSeries[] series)
        {
            if (chart == null || trackball == null || onReadoutChanged == null) return;

            // Counts only non-null series, which fixes the length of every readout's value array.
            int seriesCount = 0;
            if (series != null)
            {
                foreach (IChartSeries item in series)
                {
                    if (item == null) continue;
                    seriesCount++;
                    // Skipping series already present stops duplicates when the same series are
                    // attached again.
                    if (!trackball.Series.Contains(item)) trackball.Series.Add(item);
                }
            }

            bool publishQueued = false;
            VarioChartHoverReadout published = null;
            Action publish = delegate
            {
                publishQueued = false;
                // If the pointer has left by the time this runs, the empty readout is used rather
                // than stale trackball points.
                VarioChartHoverReadout readout = chart.IsMouseOver ? Read(trackball, seriesCount) : VarioChartHoverReadout.Empty;
                if (published != null && published.HasSameValues(readout)) return;
                published = readout;
                onReadoutChanged(readout);
            };
            Action queuePublish = delegate
            {
                // The flag stays set until publish runs, so at most one call is queued at a time.
                if (publishQueued) return;
                publishQueued = true;
                chart.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, publish);
            };

            trackball.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A null property name signals that all properties changed.
                if (e.PropertyName == null || e.PropertyName == "CurrentPoints") queuePublish();
            };
            chart.MouseMove += delegate { queuePublish(); };
            chart.MouseLeave += delegate
            {
                // Runs at once rather than queued. A publish already queued then finds IsMouseOver
                // false, reads Empty and is dropped as a repeat.
                if (published != null && published.HasSameValues(VarioChartHoverReadout.Empty)) return;
                published = VarioChartHoverReadout.Empty;
                onReadoutChanged(VarioChartHoverReadout.Empty);
            };
        }

        public static DateTime? ReadHoveredTime(TrackballBehaviour trackball)
        {
            if (trackball == null || trackball.CurrentPoints == null) return null;
            foreach (IDataPoint point in trackball.CurrentPoints)
            {
                if (point == null || point.X == null) continue;
                // The first point whose X is a DateTime wins. Points with other X types are
                // skipped.
                DateTime? time = point.X as DateTime?;
                if (time != null) return time;
            }
            return null;
        }

        static VarioChartHoverReadout Read(TrackballBehaviour trackball, int seriesCount)
        {
            DateTime? time = ReadHoveredTime(trackball);
            if (time == null) return VarioChartHoverReadout.Empty;

            double?[] values = new double?[seriesCount];
            if (trackball != null && trackball.CurrentPoints != null)
            {
                int pointIndex = 0;
                // Points fill slots in CurrentPoints order. Points beyond seriesCount are ignored,
                // and missing ones leave null; with three series and two points, slot 2 stays
                // null.
                foreach (IDataPoint point in trackball.CurrentPoints)
                {
                    if (pointIndex >= seriesCount) break;
                    // A Y that is not a double is stored as null.
                    values[pointIndex] = point == null ? null : point.Y as double?;
                    pointIndex++;
                }
            }

            return new VarioChartHoverReadout(time, values);
        }
    }
}
