// Stand-in for the outside LoggerFileLib library, which no registry serves: OziExplorer waypoints
// and a reader for .wpt files.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zenvator.BalloonLogger.LoggerFileLib.Ozi
{
    public class Waypoint
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double AltitudeMeter { get; set; }
        public string Coord1 { get; set; }
        public string Coord2 { get; set; }
    }

    public static class WaypointFile
    {
        private const double MeterPerFoot = 0.3048;
        private const double NoAltitude = -777;

        /// <summary>
        /// Reads an OziExplorer waypoint file: four header lines, then one waypoint a line with the
        /// name in field 2, latitude and longitude in fields 3 and 4 and the altitude in feet in
        /// field 15, where -777 means none and gives 0.
        /// </summary>
        public static List<Waypoint> Read(string filename, AnalyzeSettings settings)
        {
            var result = new List<Waypoint>();
            string[] lines = File.ReadAllLines(filename);
            for (int i = 4; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0) continue;
                string[] fields = lines[i].Split(',');
                var wpt = new Waypoint();
                wpt.Name = fields[1].Trim();
                wpt.Latitude = double.Parse(fields[2], CultureInfo.InvariantCulture);
                wpt.Longitude = double.Parse(fields[3], CultureInfo.InvariantCulture);
                double feet = fields.Length > 14 && fields[14].Trim().Length > 0 ? double.Parse(fields[14], CultureInfo.InvariantCulture) : NoAltitude;
                wpt.AltitudeMeter = feet == NoAltitude ? 0 : feet * MeterPerFoot;
                string coord1, coord2;
                settings.CoordSystem.Convert(wpt.Latitude, wpt.Longitude, out coord1, out coord2);
                wpt.Coord1 = coord1;
                wpt.Coord2 = coord2;
                result.Add(wpt);
            }
            return result;
        }
    }
}
