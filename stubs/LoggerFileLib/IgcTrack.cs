// Stand-in for the outside LoggerFileLib library, which no registry serves: a reader for IGC track
// files (A, HFDTE, HFCIDCOMPETITIONID, B and G records).
using System;
using System.Globalization;
using System.IO;

namespace Zenvator.BalloonLogger.LoggerFileLib.IGC
{
    public class IgcTrack : Track
    {
        /// <summary>
        /// Reads the whole file; a missing file, a fix before the date header, a malformed record or
        /// a file without fixes throws.
        /// </summary>
        public IgcTrack(string filename, AnalyzeSettings settings, bool computeVario)
        {
            Filename = filename;
            InstrumentError = settings.InstrumentError;
            DateTime? date = null;
            DateTime lastUtc = DateTime.MinValue;
            bool signed = false;
            PositionVario previous = null;
            foreach (string rawLine in File.ReadAllLines(filename))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("A") && line.Length >= 7)
                {
                    LoggerType = line.Substring(1, 3);
                    LoggerID = line.Substring(4, 3);
                }
                else if (line.StartsWith("HFDTE"))
                {
                    // "HFDTE150826" or "HFDTEDATE:150826,01"
                    string value = line.Substring(5);
                    if (value.StartsWith("DATE:")) value = value.Substring(5);
                    date = DateTime.ParseExact(value.Substring(0, 6), "ddMMyy", CultureInfo.InvariantCulture);
                }
                else if (line.StartsWith("HFCIDCOMPETITIONID"))
                {
                    PilotID = line.Substring(line.IndexOf(':') + 1).Trim();
                }
                else if (line.StartsWith("G"))
                {
                    signed = true;
                }
                else if (line.StartsWith("B"))
                {
                    if (date == null) throw new InvalidDataException("Fix before the HFDTE date record in " + filename);
                    DateTime utc = date.Value + TimeSpan.ParseExact(line.Substring(1, 6), "hhmmss", CultureInfo.InvariantCulture);
                    // Fix times that go back mean the flight passed midnight UTC.
                    while (utc < lastUtc) utc = utc.AddDays(1);
                    date = utc.Date;
                    lastUtc = utc;

                    PositionVario p = new PositionVario();
                    p.LocalTime = utc.AddHours(settings.UtcOffset);
                    p.Latitude = ParseDegrees(line.Substring(7, 2), line.Substring(9, 5), line[14], 'S');
                    p.Longitude = ParseDegrees(line.Substring(15, 3), line.Substring(18, 5), line[23], 'W');
                    p.Valid = line[24] == 'A';
                    p.PressureAltitude = int.Parse(line.Substring(25, 5), CultureInfo.InvariantCulture);
                    p.GpsAltitude = int.Parse(line.Substring(30, 5), CultureInfo.InvariantCulture);
                    string coord1, coord2;
                    settings.CoordSystem.Convert(p.Latitude, p.Longitude, out coord1, out coord2);
                    p.Coord1 = coord1;
                    p.Coord2 = coord2;
                    if (computeVario && previous != null)
                    {
                        double seconds = (p.LocalTime - previous.LocalTime).TotalSeconds;
                        if (seconds > 0) p.VarioMeterSecond = (p.PressureAltitude - previous.PressureAltitude) / seconds;
                    }
                    previous = p;
                    Points.Add(Points.Count, p);
                }
            }
            if (Points.Count == 0) throw new InvalidDataException("No fixes in " + filename);
            if (!signed && !settings.IgnoreSignature) throw new InvalidDataException("No security record in " + filename);
        }

        /// <summary>
        /// Degrees and minutes times 1000, e.g. "47" "30500" 'N' gives 47.508333.
        /// </summary>
        private static double ParseDegrees(string degrees, string minutes, char hemisphere, char negative)
        {
            double value = int.Parse(degrees, CultureInfo.InvariantCulture) + int.Parse(minutes, CultureInfo.InvariantCulture) / 60000.0;
            return hemisphere == negative ? -value : value;
        }
    }
}
