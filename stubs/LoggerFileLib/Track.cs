// Stand-in for the outside LoggerFileLib library, which no registry serves: the track, position and
// settings types that Balloon Safety Analyzer uses, written from its calls.
using System;
using System.Collections.Generic;
using CoordinateLib.CoordSystems;

namespace Zenvator.BalloonLogger.LoggerFileLib
{
    public class AltitudeMode
    {
        public enum AltitudeUnit { Meter, Feet }

        /// <summary>
        /// Pressure: the logged pressure altitude (standard atmosphere, 1013.25 hPa); QNH: that
        /// altitude corrected to the given QNH; GpsAlt: the logged GNSS altitude.
        /// </summary>
        public enum AltitudeSource { Pressure, QNH, GpsAlt }

        public AltitudeMode(string name, AltitudeUnit unit, AltitudeSource source)
        {
            Name = name;
            Unit = unit;
            Source = source;
        }

        public string Name { get; private set; }
        public AltitudeUnit Unit { get; private set; }
        public AltitudeSource Source { get; private set; }
    }

    /// <summary>
    /// No correction table of a logger is known here, so it corrects nothing.
    /// </summary>
    public class InstrumentError
    {
    }

    public class AnalyzeSettings
    {
        public AnalyzeSettings(CoordSystem coordSystem, AltitudeMode altitudeMode, double qnh, InstrumentError instrumentError, int utcOffset)
        {
            CoordSystem = coordSystem;
            AltitudeMode = altitudeMode;
            QNH = qnh;
            InstrumentError = instrumentError;
            UtcOffset = utcOffset;
        }

        public CoordSystem CoordSystem { get; private set; }
        public AltitudeMode AltitudeMode { get; private set; }
        public double QNH { get; private set; }
        public InstrumentError InstrumentError { get; private set; }
        /// <summary>
        /// Hours added to the UTC fix times to give local time.
        /// </summary>
        public int UtcOffset { get; private set; }
        /// <summary>
        /// False makes a file without a security (G) record unreadable.
        /// </summary>
        public bool IgnoreSignature { get; set; }
    }

    public class Position
    {
        public DateTime LocalTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool Valid { get; set; }
        /// <summary>
        /// "ZZB EEEEEEE": UTM zone, band letter, space, easting in whole metres.
        /// </summary>
        public string Coord1 { get; set; }
        /// <summary>
        /// Northing in whole metres.
        /// </summary>
        public string Coord2 { get; set; }
        public double PressureAltitude { get; set; }
        public double GpsAltitude { get; set; }

        public double GetAltitudeMeter(AltitudeMode mode, double qnh, InstrumentError instrumentError, string loggerType)
        {
            switch (mode.Source)
            {
                case AltitudeMode.AltitudeSource.GpsAlt:
                    return GpsAltitude;
                case AltitudeMode.AltitudeSource.QNH:
                    // Standard atmosphere: the pressure at the pressure altitude, then the height of
                    // that pressure above the QNH level.
                    double pressure = 1013.25 * Math.Pow(1 - 2.25577e-5 * PressureAltitude, 5.25588);
                    return (1 - Math.Pow(pressure / qnh, 1 / 5.25588)) / 2.25577e-5;
                default:
                    return PressureAltitude;
            }
        }
    }

    public class PositionVario : Position
    {
        /// <summary>
        /// Pressure altitude change since the previous fix, per second.
        /// </summary>
        public double VarioMeterSecond { get; set; }
    }

    public class Track
    {
        public string Filename { get; protected set; }
        public string PilotID { get; protected set; }
        public string LoggerID { get; protected set; }
        public string LoggerType { get; protected set; }
        public InstrumentError InstrumentError { get; protected set; }
        /// <summary>
        /// Keyed by position id, which counts the fixes in file order from 0.
        /// </summary>
        public SortedDictionary<int, Position> Points { get; } = new SortedDictionary<int, Position>();
    }
}
