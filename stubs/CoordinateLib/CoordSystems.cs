// Stand-in for the outside CoordinateLib library, which no registry serves: reads the coordinate
// systems named in CoordSystems.xml and converts WGS84 degrees to UTM through the ProjNET package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace CoordinateLib.CoordSystems
{
    public class CoordSystemsParser
    {
        /// <summary>
        /// Reads every CoordSystem element (attributes Name and Projection) of the file.
        /// </summary>
        public List<CoordSystem> Parse(string filename)
        {
            var result = new List<CoordSystem>();
            foreach (XElement element in XDocument.Load(filename).Root.Elements("CoordSystem"))
            {
                result.Add(new CoordSystem((string)element.Attribute("Name"), (string)element.Attribute("Projection")));
            }
            return result;
        }
    }

    public class CoordSystem
    {
        private const string Bands = "CDEFGHJKLMNPQRSTUVWX";
        private static readonly ConcurrentDictionary<int, MathTransform> transforms = new ConcurrentDictionary<int, MathTransform>();

        public CoordSystem(string name, string projection)
        {
            Name = name;
            Projection = projection;
        }

        public string Name { get; private set; }

        public string Projection { get; private set; }

        /// <summary>
        /// Converts WGS84 degrees to Coord1 = "ZZB EEEEEEE" (zone, latitude band, easting in whole
        /// metres) and Coord2 = northing in whole metres; southern points get the 10,000 km false
        /// northing.
        /// </summary>
        public void Convert(double latitude, double longitude, out string coord1, out string coord2)
        {
            if (Projection != "UTM")
                throw new NotSupportedException("Projection " + Projection + " of " + Name + " is not supported");
            int zone = Math.Min(60, (int)Math.Floor((longitude + 180) / 6) + 1);
            bool north = latitude >= 0;
            char band = Bands[Math.Max(0, Math.Min(Bands.Length - 1, (int)Math.Floor((latitude + 80) / 8)))];
            MathTransform transform = transforms.GetOrAdd(north ? zone : -zone, key =>
                new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                    GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WGS84_UTM(zone, north)).MathTransform);
            (double easting, double northing) = transform.Transform(longitude, latitude);
            coord1 = string.Format(CultureInfo.InvariantCulture, "{0:00}{1} {2:0000000}", zone, band, Math.Round(easting));
            coord2 = Math.Round(northing).ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
