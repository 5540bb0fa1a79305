/*
 * Builds two short IGC tracks from temporary files and checks how MapTrackHelper turns them into
 * map paths, altitude and vario series, view angles and correlation lines. Both tracks are parsed
 * once into static fields and shared by every test, and all times are counted from At, the first
 * fix time.
 */
using System;
using System.IO;
using CoordinateLib.CoordSystems;
using Xunit;
using Zenvator.BalloonLogger.BSA.Helper;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.IGC;

namespace BSA.Tests
{
    /// <summary>
    /// The map paths and chart series of the event reports.
    /// </summary>
    public class TrackExtractionTests
    {
        /// <summary>
        /// Matches the first B-record time and the HFDTE header date, so At.AddSeconds(n) lands
        /// exactly on the nth fix.
        /// </summary>
        private static readonly DateTime At = new DateTime(2026, 8, 15, 10, 0, 0);

        private static Track ReadTrack(params string[] fixes)
        {
            string filename = Path.GetTempFileName();
            // The date record comes before the B records so that fix times resolve to At's day.
            File.WriteAllLines(filename, new[] { "AXXX001", "HFDTE150826", "HFCIDCOMPETITIONID:7" });
            File.AppendAllLines(filename, fixes);
            var settings = new AnalyzeSettings(new CoordSystem("UTM WGS84", "UTM"),
                new AltitudeMode("use", AltitudeMode.AltitudeUnit.Meter, AltitudeMode.AltitudeSource.Pressure), 1013, new InstrumentError(), 0);
            // The written file has no G record, so signature checking is switched off.
            settings.IgnoreSignature = true;
            try
            {
                // The return expression is evaluated before finally runs, so the track is parsed
                // before the file is deleted, and the file is still deleted if parsing throws.
                return new IgcTrack(filename, settings, true);
            }
            finally
            {
                File.Delete(filename);
            }
        }

        // Pilot A flies at 1000 m; pilot B is about 100 m north of A and 100 m higher.
        private static readonly Track PilotA = ReadTrack(
            "B1000004730000N00830000EA0100001050",
            "B1000014730000N00830000EA0100001050",
            "B1000024730000N00830000EA0100201052",
            "B1000034730000N00830000EV0100401054");
        /// <summary>
        /// B's fixes sit 0.054 minutes of latitude north of A and 100 m higher in pressure
        /// altitude, and exist only at seconds 1 and 2.
        /// </summary>
        private static readonly Track PilotB = ReadTrack(
            "B1000014730054N00830000EA0110001150",
            "B1000024730054N00830000EA0110201152");

        [Fact]
        public void TrackWindowHoldsValidFixesWithBothEnds()
        {
            Assert.Equal(4, PilotA.Points.Count);
            // The fourth fix is marked V (invalid), so it counts in Points but is dropped from the
            // extracted path.
            Assert.Equal(3, MapTrackHelper.ExtractTrack(PilotA).Count);
            // Window bounds are inclusive: seconds 1 to 3 keep fixes 1 and 2, and fix 3 is left
            // out because it is invalid.
            GeoPath window = MapTrackHelper.ExtractTrack(PilotA, At.AddSeconds(1), At.AddSeconds(3));
            Assert.Equal(2, window.Count);
            Assert.Equal(47.5, window[0].Latitude, 6);
        }

        [Fact]
        public void AltitudeIsCorrectedToQnhAndVarioFollowsIt()
        {
            var standard = MapTrackHelper.ExtractAltitude(PilotA, At, At.AddSeconds(3), 1013.25);
            // Unlike the path, the altitude series keeps all four fixes, including the invalid
            // one.
            Assert.Equal(4, standard.Count);
            // At standard QNH the corrected altitude equals the recorded pressure altitude of 1000
            // m.
            Assert.Equal(1000, (double)standard[0].Y, 3);
            // About 8.3 m per hPa near the ground.
            double high = (double)MapTrackHelper.ExtractAltitude(PilotA, At, At, 1023.25)[0].Y;
            Assert.InRange(high, 1080, 1090);

            var vario = MapTrackHelper.ExtractVario(PilotA, At.AddSeconds(2), At.AddSeconds(2));
            // Pressure altitude rises from 1000 to 1002 m between seconds 1 and 2, which gives 2
            // m/s.
            Assert.Equal(2, (double)vario[0].Y, 6);
        }

        [Fact]
        public void ViewAngleIsSignedElevationOfTheOtherBalloon()
        {
            var fromA = MapTrackHelper.ExtractViewAngle(PilotA, PilotB, At, At.AddSeconds(3));
            var fromB = MapTrackHelper.ExtractViewAngle(PilotB, PilotA, At, At.AddSeconds(3));
            // Only seconds 1 and 2 have fixes in both tracks, so the series has two points,
            // starting at second 1.
            Assert.Equal(2, fromA.Count);
            Assert.Equal(At.AddSeconds(1), fromA[0].X);
            // A rise of 100 m over about 100 m of horizontal distance gives atan(1), about 45
            // degrees, which is positive looking up from A and negative looking down from B.
            Assert.InRange((double)fromA[0].Y, 44, 46);
            Assert.InRange((double)fromB[0].Y, -46, -44);
        }

        [Fact]
        public void CorrelationNeedsAFixOfBothTracksAtThatTime()
        {
            // At second 0 B has no fix, and at second 3 B has no fix and A's fix is invalid.
            Assert.Null(MapTrackHelper.ExtractCorrelationPoints(PilotA, PilotB, At));
            Assert.Null(MapTrackHelper.ExtractCorrelationPoints(PilotA, PilotB, At.AddSeconds(3)));
            GeoPath line = MapTrackHelper.ExtractCorrelationPoints(PilotA, PilotB, At.AddSeconds(1));
            Assert.Equal(2, line.Count);
            // The line runs from the first track to the second, so B's end lies further north.
            Assert.True(line[1].Latitude > line[0].Latitude);
        }
    }
}
