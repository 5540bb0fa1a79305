/*
 * Holds the user settings of the analysis tool as a data-contract object that a UI can bind to,
 * raising PropertyChanged from its setters and reporting a QNH range error through IDataErrorInfo.
 * The constructor and CheckAndCorrect fill every missing limit table, colour, highlight time and
 * view angle with defaults, so CheckAndCorrect should run again after the object is loaded from a
 * stream. Colours are stored as strings and mirrored into WPF Color fields that only the string
 * setters and CheckAndCorrect write. AnalyzeSettings is built lazily from the coordinate system
 * file, the altitude mode, QNH and UtcOffset, and is cached until QNH or UtcOffset changes.
 */
using CoordinateLib.CoordSystems;
using Zenvator.BalloonLogger.LoggerFileLib;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media;
using static Zenvator.BalloonLogger.LoggerFileLib.AltitudeMode;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    [DataContract(Namespace = "Zenvator.BalloonLogger.BSA", Name = "BSASettings")]
    public class BSASettings : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Created on first read of AltitudeMode and then reused; there is no setter, so its value
        /// is fixed for the life of the object.
        /// </summary>
        private Zenvator.BalloonLogger.LoggerFileLib.AltitudeMode altitudeMode;
        /// <summary>
        /// Cache behind the AnalyzeSettings property; null means it must be rebuilt, and the QNH
        /// and UtcOffset setters reset it to null.
        /// </summary>
        private AnalyzeSettings analyzeSettings;
        private double qnh;
        private int utcOffset;
        /// <summary>
        /// Each colour string is the serialized form and the matching Color field is its parsed
        /// value; both change together, either in the string setter or in CheckAndCorrect.
        /// </summary>
        private string pilot1ColorString;
        private string pilot2ColorString;
        private string timeCorrelationColorString;
        private string eventHighlightColorString;
        private Color pilot1Color;
        private Color pilot2Color;
        private Color timeCorrelationColor;
        private Color eventHighlightColor;
        private string customMapTilesUrl;
        private int trackHighlightSeconds;
        private double balloonViewAngleNarrow;
        private double balloonViewAngleWide;

        public const string DefaultLimitSource = "COH2026";

        [DataMember]
        public LimitDefinition NearmissLimits { get; set; }

        [DataMember]
        public LimitDefinition AbsVerticalLimits { get; set; }

        [DataMember]
        public LimitDefinition PointLimits { get; set; }

        [DataMember]
        public double QNH
        {
            get { return qnh; }
            // Dropping the cache makes the next AnalyzeSettings read build a new object with this
            // QNH; an AnalyzeSettings object already handed out keeps the old value, and no change
            // event is raised for AnalyzeSettings.
            set { qnh = value; analyzeSettings = null;  OnPropertyChanged("QNH"); }
        }

        [DataMember]
        public int UtcOffset
        {
            get { return utcOffset; }
            // Clears the cache for the same reason as QNH, because the cached AnalyzeSettings
            // captures UtcOffset when it is built.
            set { utcOffset = value; analyzeSettings = null; OnPropertyChanged("UtcOffset");  }
        }

        [DataMember]
        public int TrackHighlightSeconds
        {
            get { return trackHighlightSeconds; }
            // No range check here; a value of 0 or less, or above 360, stays until CheckAndCorrect
            // replaces it with 60.
            set { trackHighlightSeconds = value; OnPropertyChanged("TrackHighlightSeconds"); }
        }

        /// <summary>
        /// Only the string is a data member, stored under the name "Pilot1Color"; the Color
        /// property is rebuilt from it through this setter when the object is deserialized.
        /// </summary>
        [DataMember(Name = "Pilot1Color")]
        public string Pilot1ColorString 
        { 
            get { return pilot1ColorString; } 
            set 
            { 
                try
                {
                    // The Color field is assigned first and the string second, so if
                    // ConvertFromString throws, neither field changes and the previous pair stays
                    // consistent. For example "#FF00FF00" is accepted, while a name the converter
                    // does not know leaves the old colour.
                    pilot1Color = (Color)ColorConverter.ConvertFromString(value); 
                    pilot1ColorString = value;
                }
                catch(System.Exception)
                {
                    //ignore if color value cannot be converted
                }
                // Raised even when the value was rejected, and under the name of the Color
                // property rather than Pilot1ColorString, so bindings to Pilot1Color refresh.
                OnPropertyChanged("Pilot1Color"); 
            }
        }

        /// <summary>
        /// Read-only; change it through Pilot1ColorString.
        /// </summary>
        public Color Pilot1Color { get { return pilot1Color; } }

        [DataMember(Name = "Pilot2Color")]
        public string Pilot2ColorString 
        { 
            get { return pilot2ColorString; } 
            set 
            { 
                try
                {
                    // Same rule as Pilot1ColorString: the field pair changes only when the string
                    // converts, and the event still fires otherwise.
                    pilot2Color = (Color)ColorConverter.ConvertFromString(value); 
                    pilot2ColorString = value;
                }
                catch(System.Exception)
                {
                    //ignore if color value cannot be converted
                }
                OnPropertyChanged("Pilot2Color"); 
            }
        }

        public Color Pilot2Color { get { return pilot2Color; } }

        [DataMember(Name = "TimeCorrelationColor")]
        public string TimeCorrelationColorString 
        { 
            get { return timeCorrelationColorString; } 
            set 
            { 
                try
                {
                    // Same convert-then-store rule as the pilot colours.
                    timeCorrelationColor = (Color)ColorConverter.ConvertFromString(value); 
                    timeCorrelationColorString = value;
                }
                catch(System.Exception)
                {
                    //ignore if color value cannot be converted
                }
                OnPropertyChanged("TimeCorrelationColor"); 
            }
        }

        public Color TimeCorrelationColor { get { return timeCorrelationColor; } }

        [DataMember(Name = "EventHighlightColor")]
        public string EventHighlightColorString 
        { 
            get { return eventHighlightColorString; } 
            set 
            { 
                try
                {
                    // Same convert-then-store rule as the pilot colours.
                    eventHighlightColor = (Color)ColorConverter.ConvertFromString(value); 
                    eventHighlightColorString = value;
                }
                catch(System.Exception)
                {
                    //ignore if color value cannot be converted
                }
                OnPropertyChanged("EventHighlightColor"); 
            }
        }

        public Color EventHighlightColor { get { return eventHighlightColor; } }

        [DataMember]
        public string CustomMapTilesUrl
        {
            get { return customMapTilesUrl; }
            set
            {
                // Stored unchecked; HasCustomMap depends on it, but no change event is raised for
                // HasCustomMap.
                customMapTilesUrl = value;
                OnPropertyChanged("CustomMapTilesUrl");
            }
        }

        [DataMember]
        public double BalloonViewAngleWide
        {
            get { return balloonViewAngleWide; }
            set
            {
                // A value of exactly 0 is replaced with 55 by CheckAndCorrect.
                balloonViewAngleWide = value;
                OnPropertyChanged("BalloonViewAngleWide");
            }
        }

        [DataMember]
        public double BalloonViewAngleNarrow
        {
            get { return balloonViewAngleNarrow; }
            set
            {
                // A value of exactly 0 is replaced with 65 by CheckAndCorrect.
                balloonViewAngleNarrow = value;
                OnPropertyChanged("BalloonViewAngleNarrow");
            }
        }

        public bool HasCustomMap
        {
            // Null and "" both mean no custom map; the constructor starts with "".
            get { return !string.IsNullOrEmpty(customMapTilesUrl); }
        }

        public BSASettings()
        {
            // Goes through the property setters, which also clear the AnalyzeSettings cache; no
            // handler can be attached yet, so the events reach no one.
            this.QNH = 1013;
            this.UtcOffset = 0;
            // Written to the field directly; CheckAndCorrect then turns this 0 into 60.
            this.trackHighlightSeconds = 0;
            // The three limit tables start as null so CheckAndCorrect installs the defaults.
            this.NearmissLimits = null;
            this.AbsVerticalLimits = null;
            this.PointLimits = null;
            // Left empty so CheckAndCorrect sets it to "Red"; the other colour strings are still
            // null and get their defaults the same way.
            this.pilot1ColorString = "";
            this.CustomMapTilesUrl = "";
            // Must run last, after every field it checks has its starting value.
            this.CheckAndCorrect();
        }

        public Zenvator.BalloonLogger.LoggerFileLib.AltitudeMode AltitudeMode
        {
            get
            {
                // Defaults to pressure altitude in meters; the first argument is passed on as it
                // stands.
                if (altitudeMode == null)
                {
                    altitudeMode = new Zenvator.BalloonLogger.LoggerFileLib.AltitudeMode("use", AltitudeUnit.Meter, AltitudeSource.Pressure);
                }
                return altitudeMode;
            }
        }

        public AnalyzeSettings AnalyzeSettings
        {
            get
            {
                if (analyzeSettings == null)
                {
                    // Parses "CoordSystems.xml" again every time the cache is rebuilt, that is
                    // after each QNH or UtcOffset change followed by a read.
                    var csdirectory = new CoordSystemsParser().Parse("CoordSystems.xml");

                    CoordSystem utmCoordinateSystem = null;
                    // Takes the first entry named exactly "UTM WGS84"; if none matches, null is
                    // passed on as the coordinate system.
                    foreach (var cs in csdirectory)
                    {
                        if (cs.Name == "UTM WGS84")
                        {
                            utmCoordinateSystem = cs;
                            break;
                        }
                    }
                    // Captures the current AltitudeMode, QNH and UtcOffset and a fresh
                    // InstrumentError; later changes reach it only through a rebuild.
                    analyzeSettings = new AnalyzeSettings(utmCoordinateSystem, AltitudeMode, QNH, new InstrumentError(), UtcOffset);
                    analyzeSettings.IgnoreSignature = true;
                }
                return analyzeSettings;
            }
        }

        /// <summary>
        /// Returns a new object on every call, so a caller can edit the result without affecting
        /// the defaults or other settings objects.
        /// </summary>
        public static LimitDefinition GetDefaultNearmissLimits()
        {
            var limits = new LimitDefinition();

            // Three Limit3d entries follow, each with four PenaltyDefinition tables. Within a
            // table the PenaltyPoints keys run in order: upward from a positive start in the lower
            // tables and downward from a negative start in the upper tables.
            var limit1 = new Limit3d("Limit1", 25, 3, 0);
            limit1.PenaltyLower = new PenaltyDefinition();
            limit1.PenaltyLower.Add(new PenaltyPoints(2.0, 50));
            limit1.PenaltyLower.Add(new PenaltyPoints(3.0, 100));
            limit1.PenaltyLower.Add(new PenaltyPoints(4.0, 300));
            limit1.PenaltyLower.Add(new PenaltyPoints(5.0, 500));
            limit1.PenaltyLower.Add(new PenaltyPoints(6.0, 700));
            limit1.PenaltyLower.Add(new PenaltyPoints(7.0, 900));
            limit1.PenaltyLower.Add(new PenaltyPoints(8.0, 1000));
            limit1.PenaltyLowerReduced = new PenaltyDefinition();
            // The reduced tables use the same keys as the normal table of the same side, but their
            // first entries carry the value -2 in place of a points amount.
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(2.0, -2));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(3.0, -2));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(4.0, 100));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(5.0, 300));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(6.0, 500));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(7.0, 700));
            limit1.PenaltyLowerReduced.Add(new PenaltyPoints(8.0, 900));

            limit1.PenaltyUpper = new PenaltyDefinition();
            limit1.PenaltyUpper.Add(new PenaltyPoints(-2.0, 100));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-3.0, 200));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-4.0, 400));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-5.0, 600));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-6.0, 800));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-7.0, 1000));
            limit1.PenaltyUpper.Add(new PenaltyPoints(-8.0, 1000));
            limit1.PenaltyUpperReduced = new PenaltyDefinition();
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-2.0, -2));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-3.0, 100));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-4.0, 200));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-5.0, 400));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-6.0, 600));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-7.0, 800));
            limit1.PenaltyUpperReduced.Add(new PenaltyPoints(-8.0, 1000));

            limits.Add(limit1);

            // Limit2 uses the same layout as Limit1, but its lower and upper tables start one or
            // more steps further out.
            var limit2 = new Limit3d("Limit2", 50, 5, 0);
            limit2.PenaltyLower = new PenaltyDefinition();
            limit2.PenaltyLower.Add(new PenaltyPoints(3.0, 50));
            limit2.PenaltyLower.Add(new PenaltyPoints(4.0, 100));
            limit2.PenaltyLower.Add(new PenaltyPoints(5.0, 300));
            limit2.PenaltyLower.Add(new PenaltyPoints(6.0, 500));
            limit2.PenaltyLower.Add(new PenaltyPoints(7.0, 700));
            limit2.PenaltyLower.Add(new PenaltyPoints(8.0, 900));
            limit2.PenaltyLowerReduced = new PenaltyDefinition();
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(3.0, -2));
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(4.0, -2));
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(5.0, 100));
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(6.0, 300));
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(7.0, 500));
            limit2.PenaltyLowerReduced.Add(new PenaltyPoints(8.0, 700));


            limit2.PenaltyUpper = new PenaltyDefinition();
            limit2.PenaltyUpper.Add(new PenaltyPoints(-3.0, 50));
            limit2.PenaltyUpper.Add(new PenaltyPoints(-4.0, 100));
            limit2.PenaltyUpper.Add(new PenaltyPoints(-5.0, 200));
            limit2.PenaltyUpper.Add(new PenaltyPoints(-6.0, 400));
            limit2.PenaltyUpper.Add(new PenaltyPoints(-7.0, 600));
            limit2.PenaltyUpper.Add(new PenaltyPoints(-8.0, 800));
            limit2.PenaltyUpperReduced = new PenaltyDefinition();
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-3.0, -2));
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-4.0, -2));
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-5.0, 100));
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-6.0, 200));
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-7.0, 400));
            limit2.PenaltyUpperReduced.Add(new PenaltyPoints(-8.0, 600));

            limits.Add(limit2);

            // Limit3 again has the same layout, with shorter tables: five lower keys and four
            // upper keys.
            var limit3 = new Limit3d("Limit3", 75, 8, 0);
            limit3.PenaltyLower = new PenaltyDefinition();
            limit3.PenaltyLower.Add(new PenaltyPoints(4.0, 50));
            limit3.PenaltyLower.Add(new PenaltyPoints(5.0, 100));
            limit3.PenaltyLower.Add(new PenaltyPoints(6.0, 300));
            limit3.PenaltyLower.Add(new PenaltyPoints(7.0, 500));
            limit3.PenaltyLower.Add(new PenaltyPoints(8.0, 700));
            limit3.PenaltyLowerReduced = new PenaltyDefinition();
            limit3.PenaltyLowerReduced.Add(new PenaltyPoints(4.0, -2));
            limit3.PenaltyLowerReduced.Add(new PenaltyPoints(5.0, -2));
            limit3.PenaltyLowerReduced.Add(new PenaltyPoints(6.0, 100));
            limit3.PenaltyLowerReduced.Add(new PenaltyPoints(7.0, 300));
            limit3.PenaltyLowerReduced.Add(new PenaltyPoints(8.0, 500));

            limit3.PenaltyUpper = new PenaltyDefinition();
            limit3.PenaltyUpper.Add(new PenaltyPoints(-5.0, 100));
            limit3.PenaltyUpper.Add(new PenaltyPoints(-6.0, 200));
            limit3.PenaltyUpper.Add(new PenaltyPoints(-7.0, 400));
            limit3.PenaltyUpper.Add(new PenaltyPoints(-8.0, 600));
            limit3.PenaltyUpperReduced = new PenaltyDefinition();
            limit3.PenaltyUpperReduced.Add(new PenaltyPoints(-5.0, -2));
            limit3.PenaltyUpperReduced.Add(new PenaltyPoints(-6.0, 100));
            limit3.PenaltyUpperReduced.Add(new PenaltyPoints(-7.0, 200));
            limit3.PenaltyUpperReduced.Add(new PenaltyPoints(-8.0, 400));

            limits.Add(limit3);

            return limits;
        }

        /// <summary>
        /// Only one limit is defined, named "Limit4".
        /// </summary>
        public static LimitDefinition GetDefaultAbsVerticalLimits()
        {
            var limits = new LimitDefinition();

            // The penalty keys sit just above whole numbers, for example 8.01 and 9.01, with
            // points rising 250 per step from 250 to 1000.
            var limit4 = new LimitAbs("Limit4", 8, 10);
            limit4.PenaltyLower = new PenaltyDefinition();
            limit4.PenaltyLower.Add(new PenaltyPoints(8.01, 250));
            limit4.PenaltyLower.Add(new PenaltyPoints(9.01, 500));
            limit4.PenaltyLower.Add(new PenaltyPoints(10.01, 750));
            limit4.PenaltyLower.Add(new PenaltyPoints(11.01, 1000));

            limits.Add(limit4);

            return limits;
        }

        /// <summary>
        /// Only replaces values that are missing or out of range; a non-empty limit table or a set
        /// colour string is kept as it is. Colours and numbers are written to fields, so no
        /// PropertyChanged is raised for anything fixed here.
        /// </summary>
        public void CheckAndCorrect()
        {
            // An empty table counts as missing, so a stream holding zero limits still ends up with
            // the three default Limit3d entries.
            if (NearmissLimits == null || NearmissLimits.Count == 0)
            {
                NearmissLimits = GetDefaultNearmissLimits();
            }

            if (AbsVerticalLimits == null || AbsVerticalLimits.Count == 0)
            {
                AbsVerticalLimits = GetDefaultAbsVerticalLimits();
            }

            if (PointLimits == null || PointLimits.Count == 0)
            {
                // Unlike the other two tables, these defaults are built here rather than by a
                // static Get method, so no caller can fetch them separately.
                PointLimits = new LimitDefinition();
                PointLimits.Add(new Limit2d("Limit1 Climb", 50, 300, 2, 0));
                PointLimits.Add(new Limit2d("Limit1 Descend", 50, 300, -3, 0));
                PointLimits.Add(new Limit2d("Limit2 Climb", 100, 300, 4, 0));
                PointLimits.Add(new Limit2d("Limit2 Descend", 100, 300, -5, 0));
            }

            // The string setter never stores an unconvertible value, so an empty or null string is
            // the only case left to fix; string and Color are set together to keep the pair in
            // step.
            if( string.IsNullOrEmpty(pilot1ColorString))
            {
                pilot1ColorString = "Red";
                pilot1Color = Colors.Red;
            }
            if( string.IsNullOrEmpty(pilot2ColorString))
            {
                pilot2ColorString = "Blue";
                pilot2Color = Colors.Blue;
            }
            if( string.IsNullOrEmpty(timeCorrelationColorString))
            {
                timeCorrelationColorString = "DarkGray";
                timeCorrelationColor = Colors.DarkGray;
            }
            if( string.IsNullOrEmpty(eventHighlightColorString))
            {
                eventHighlightColorString = "Yellow";
                eventHighlightColor = Colors.Yellow;
            }
            // For example 0 or 400 becomes 60, while 1 and 360 are kept.
            if( trackHighlightSeconds <= 0 || trackHighlightSeconds > 360 )
            {
                trackHighlightSeconds = 60;
            }
            // Only an exact 0 counts as unset; a negative angle is left unchanged.
            if (this.balloonViewAngleWide == 0)
            {
                this.balloonViewAngleWide = 55;
            }
            if (this.balloonViewAngleNarrow == 0)
            {
                this.balloonViewAngleNarrow = 65;
            }
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Because of Conditional("DEBUG"), the compiler drops calls to this method from builds
        /// without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, 
            // public, instance property on this object.
            if (System.ComponentModel.TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot make the invocation hit null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

        #region IDataErrorInfo Members
        public string Error
        {
            // Always empty: errors are only reported per property through the indexer below.
            get { return string.Empty; }
        }
        public string this[string columnName]
        {
            get
            {
                StringBuilder errMsg = new StringBuilder();
                // A null or empty column name asks about the whole object, which here means
                // checking QNH too.
                if (string.IsNullOrEmpty(columnName) || columnName == "QNH")
                {
                    // The bounds themselves are valid: 900 and 1100 pass, while 899.9 or 1100.1
                    // produce the message.
                    if (this.QNH < 900 || this.QNH > 1100)
                        errMsg.Append("QNH out of range!");
                }
                // Every column other than QNH gets an empty string, which a binding treats as no
                // error.
                return errMsg.ToString();
            }
        }
        #endregion // IDataErrorInfo Members
    }
}
