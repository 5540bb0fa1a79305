/*
 * Holds an immutable pair of latitude and longitude in degrees; the constructor sets both, and
 * nothing checks their range.
 */
namespace Zenvator.BalloonLogger.BSA.Helper
{
    /// <summary>
    /// A position in WGS84 degrees.
    /// </summary>
    public struct GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
