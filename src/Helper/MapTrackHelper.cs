using System;
using System.Collections.Generic;
using Visiblox.Charts;
using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.Helper
{
    /// <summary>
    /// Extracts map paths and chart series from tracks; time windows include both ends.
    /// </summary>
    internal static class MapTrackHelper
    {
        private static readonly AltitudeMode QnhAltitudeMode = new AltitudeMode("use", AltitudeMode.AltitudeUnit.Meter, AltitudeMode.AltitudeSource.QNH);
        private static readonly AltitudeMode PressureAltitudeMode = new AltitudeMode("use", AltitudeMode.AltitudeUnit.Meter, AltitudeMode.AltitudeSource.Pressure);

        /// <summary>
        /// The valid fixes of the whole track.
        /// </summary>
        public static GeoPath ExtractTrack(Track track)
        {
            return ExtractTrack(track, DateTime.MinValue, DateTime.MaxValue);
        }

        public static GeoPath ExtractTrack(Track track, DateTime startTime, DateTime endTime)
        {
            List<GeoPoint> points = new List<GeoPoint>();
            foreach (Position p in InWindow(track, startTime, endTime))
            {
                if (p.Valid)
                {
                    points.Add(new GeoPoint(p.Latitude, p.Longitude));
                }
            }
            return new GeoPath(points);
        }

        /// <summary>
        /// QNH altitude in metres.
        /// </summary>
        public static DataSeries<DateTime, double> ExtractAltitude(Track track, DateTime startTime, DateTime endTime, double qnh)
        {
            DataSeries<DateTime, double> series = new DataSeries<DateTime, double>();
            foreach (Position p in InWindow(track, startTime, endTime))
            {
                series.Add(p.LocalTime, p.GetAltitudeMeter(QnhAltitudeMode, qnh, track.InstrumentError, track.LoggerType));
            }
            return series;
        }

        public static DataSeries<DateTime, double> ExtractVario(Track track, DateTime startTime, DateTime endTime)
        {
            DataSeries<DateTime, double> series = new DataSeries<DateTime, double>();
            foreach (Position p in InWindow(track, startTime, endTime))
            {
                series.Add(p.LocalTime, ((PositionVario)p).VarioMeterSecond);
            }
            return series;
        }

        /// <summary>
        /// The signed elevation angle in degrees at which the pilot of track1 sees the balloon of
        /// track2, for each second where both have a valid fix in the same zone; positive when the
        /// other balloon is higher.
        /// </summary>
        public static DataSeries<DateTime, double> ExtractViewAngle(Track track1, Track track2, DateTime startTime, DateTime endTime)
        {
            Dictionary<DateTime, Position> others = new Dictionary<DateTime, Position>();
            foreach (Position p in InWindow(track2, startTime, endTime))
            {
                others[p.LocalTime] = p;
            }

            DataSeries<DateTime, double> series = new DataSeries<DateTime, double>();
            foreach (Position p1 in InWindow(track1, startTime, endTime))
            {
                Position p2;
                if (!others.TryGetValue(p1.LocalTime, out p2) || !p1.Valid || !p2.Valid || p1.Coord1.Substring(0, 3) != p2.Coord1.Substring(0, 3))
                {
                    continue;
                }
                double dx = int.Parse(p2.Coord1.Substring(4)) - int.Parse(p1.Coord1.Substring(4));
                double dy = int.Parse(p2.Coord2) - int.Parse(p1.Coord2);
                double dh = p2.GetAltitudeMeter(PressureAltitudeMode, 0, track2.InstrumentError, track2.LoggerType)
                    - p1.GetAltitudeMeter(PressureAltitudeMode, 0, track1.InstrumentError, track1.LoggerType);
                series.Add(p1.LocalTime, Math.Atan2(dh, Math.Sqrt(dx * dx + dy * dy)) * 180 / Math.PI);
            }
            return series;
        }

        /// <summary>
        /// The positions of both tracks at that local time, or null when either has no valid fix
        /// then.
        /// </summary>
        public static GeoPath ExtractCorrelationPoints(Track track1, Track track2, DateTime time)
        {
            Position p1 = FindValid(track1, time);
            Position p2 = FindValid(track2, time);
            if (p1 == null || p2 == null)
            {
                return null;
            }
            return new GeoPath(new[] { new GeoPoint(p1.Latitude, p1.Longitude), new GeoPoint(p2.Latitude, p2.Longitude) });
        }

        private static Position FindValid(Track track, DateTime time)
        {
            foreach (Position p in InWindow(track, time, time))
            {
                if (p.Valid)
                {
                    return p;
                }
            }
            return null;
        }

        private static IEnumerable<Position> InWindow(Track track, DateTime startTime, DateTime endTime)
        {
            foreach (Position p in track.Points.Values)
            {
                if (p.LocalTime >= startTime && p.LocalTime <= endTime)
                {
                    yield return p;
                }
            }
        }
    }
}
