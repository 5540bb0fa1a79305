/*
 * Exposes one event between two tracks to a WPF view: map centre and zoom, full, widened and
 * event-only map tracks, chart series for altitude, variometer and view angle, text summaries and
 * constant band series for the charts. Most track and chart data come from MapTrackHelper over a
 * window that widens the event's StartTime to EndTime by the TrackHighlightSeconds setting on each
 * side. The full and widened tracks, the map centre and the correlation lines are computed on
 * first read and then cached; the other series are rebuilt on every read. Setters raise change
 * notices through ViewModelBase, and derived types supply Title and may supply ViolationsView.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Visiblox.Charts;
using Zenvator.BalloonLogger.BSA.Helper;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    internal abstract class TwoPilotEventViewModel : ViewModelBase, IEventViewModel
    {
        /// <summary>
        /// Set once by the constructor; every track, time and summary below is read from this
        /// event.
        /// </summary>
        private Zenvator.BalloonLogger.BSA.BusinessLogic.TwoPilotEvent twoPilotEvent;
        /// <summary>
        /// Stays null until the first read computes it or a caller assigns a value.
        /// </summary>
        private GeoPoint? mapCenter;
        /// <summary>
        /// Zoom used by the map until the view assigns another level.
        /// </summary>
        private int mapZoomLevel = 17;
        /// <summary>
        /// These four caches stay null until their property is first read, and are never cleared
        /// afterwards.
        /// </summary>
        private GeoPath track1;
        private GeoPath track2;
        private GeoPath shortTrack1;
        private GeoPath shortTrack2;
        private bool showCustomMapOverlay;
        private bool showAltitude = true;
        private bool showVariometer = true;
        private bool showViewAngle = true;
        private bool showReducedPenalty;
        /// <summary>
        /// Filled on the first read of TrackCorrelation and reused afterwards.
        /// </summary>
        private IReadOnlyList<GeoPath> trackCorrelation;
        /// <summary>
        /// Step in seconds between correlation lines, walking outward from the event's start and
        /// end.
        /// </summary>
        private const int TrackCorrelationInterval = 20;

        public TwoPilotEventViewModel(Zenvator.BalloonLogger.BSA.BusinessLogic.TwoPilotEvent twoPilotEvent)
        {
            this.twoPilotEvent = twoPilotEvent;
        }

        public Zenvator.BalloonLogger.BSA.BusinessLogic.TwoPilotEvent TwoPilotEvent => this.twoPilotEvent;

        public GeoPoint? MapCenter
        {
            get
            {
                // The default centre is the plain mean of four points: each track's start and end
                // point at its StartPid and EndPid. For example, latitudes 47.0, 47.2, 47.1 and
                // 47.3 give 47.15.
                if (!mapCenter.HasValue)
                {
                    double lat = (twoPilotEvent.Track1.Points[twoPilotEvent.StartPid1].Latitude
                                  + twoPilotEvent.Track1.Points[twoPilotEvent.EndPid1].Latitude
                                  + twoPilotEvent.Track2.Points[twoPilotEvent.StartPid2].Latitude
                                  + twoPilotEvent.Track2.Points[twoPilotEvent.EndPid2].Latitude) / 4.0;

                    double lon = (twoPilotEvent.Track1.Points[twoPilotEvent.StartPid1].Longitude
                                  + twoPilotEvent.Track1.Points[twoPilotEvent.EndPid1].Longitude
                                  + twoPilotEvent.Track2.Points[twoPilotEvent.StartPid2].Longitude
                                  + twoPilotEvent.Track2.Points[twoPilotEvent.EndPid2].Longitude) / 4.0;
                    this.mapCenter = new GeoPoint(lat, lon);
                }

                return mapCenter;
            }
            set
            {
                // Assigning null makes the next read compute the default centre again.
                this.mapCenter = value;
                OnPropertyChanged("MapCenter");
            }
        }

        public int MapZoomLevel
        {
            get => this.mapZoomLevel;
            set
            {
                mapZoomLevel = value;
                OnPropertyChanged("MapZoomLevel");
            }
        }
        public abstract string Title { get; }

        public bool ShowCustomMapOverlay
        {
            get => this.showCustomMapOverlay;
            set
            {
                this.showCustomMapOverlay = value;
                OnPropertyChanged("ShowCustomMapOverlay");
            }
        }

        public bool ShowAltitude
        {
            get => this.showAltitude;
            set
            {
                this.showAltitude = value;
                OnPropertyChanged("ShowAltitude");
            }
        }

        public bool ShowVariometer
        {
            get => this.showVariometer;
            set
            {
                this.showVariometer = value;
                OnPropertyChanged("ShowVariometer");
            }
        }

        public bool ShowViewAngle
        {
            get => this.showViewAngle;
            set
            {
                this.showViewAngle = value;
                OnPropertyChanged("ShowViewAngle");
            }
        }

        public bool ShowReducedPenalty
        {
            get => this.showReducedPenalty;
            set
            {
                // The two column widths are derived from this flag, so they are notified as well,
                // or bound columns would keep their old width.
                this.showReducedPenalty = value;
                OnPropertyChanged("ShowReducedPenalty");
                OnPropertyChanged("PenaltyColumnWidth");
                OnPropertyChanged("ReducedPenaltyColumnWidth");
            }
        }

        public GeoPath Track1
        {
            get
            {
                if (this.track1 == null)
                {
                    // The whole track, with no time window, cached after the first read.
                    this.track1 = MapTrackHelper.ExtractTrack(twoPilotEvent.Track1);
                }
                return this.track1;
            }
        }

        public GeoPath ShortTrack1
        {
            get
            {
                if (this.shortTrack1 == null)
                {
                    // The window is widened by TrackHighlightSeconds on both sides. For example,
                    // an event from 10:00:00 to 10:02:00 with a setting of 60 gives 09:59:00 to
                    // 10:03:00. Because the result is cached, a later change to the setting has no
                    // effect here.
                    this.shortTrack1 = MapTrackHelper.ExtractTrack(
                        twoPilotEvent.Track1,
                        twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                        twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds)
                    );
                }
                return this.shortTrack1;
            }
        }

        /// <summary>
        /// Not cached, so a new path is extracted on every read.
        /// </summary>
        public GeoPath EventTrack1 => MapTrackHelper.ExtractTrack(twoPilotEvent.Track1, twoPilotEvent.StartTime, twoPilotEvent.EndTime);

        public GeoPath Track2
        {
            get
            {
                if (this.track2 == null)
                {
                    this.track2 = MapTrackHelper.ExtractTrack(twoPilotEvent.Track2);
                }
                return this.track2;
            }
        }

        public GeoPath ShortTrack2
        {
            get
            {
                if (this.shortTrack2 == null)
                {
                    this.shortTrack2 = MapTrackHelper.ExtractTrack(
                            twoPilotEvent.Track2,
                            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds)
                        );
                }
                return this.shortTrack2;
            }
        }

        public GeoPath EventTrack2 => MapTrackHelper.ExtractTrack(twoPilotEvent.Track2, twoPilotEvent.StartTime, twoPilotEvent.EndTime);

        /// <summary>
        /// Altitude is reduced with the event's QNH over the widened window.
        /// </summary>
        public DataSeries<DateTime, double> Altitude1 => MapTrackHelper.ExtractAltitude(
            twoPilotEvent.Track1, 
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.QNH);

        public DataSeries<DateTime, double> EventAltitude1 => MapTrackHelper.ExtractAltitude(twoPilotEvent.Track1, twoPilotEvent.StartTime, twoPilotEvent.EndTime, twoPilotEvent.QNH);

        public DataSeries<DateTime, double> Altitude2 => MapTrackHelper.ExtractAltitude(
            twoPilotEvent.Track2,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.QNH);

        public DataSeries<DateTime, double> EventAltitude2 => MapTrackHelper.ExtractAltitude(twoPilotEvent.Track2, twoPilotEvent.StartTime, twoPilotEvent.EndTime, twoPilotEvent.QNH);

        /// <summary>
        /// The widened window only decides which samples feed the altitude extremes; the band
        /// itself covers just the event's own start to end.
        /// </summary>
        public DataSeries<DateTime, double> EventBand => ExtractEventBand(
            twoPilotEvent.Track1,
            twoPilotEvent.Track2,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        /// <summary>
        /// A fixed band from 0 to 90, one point per second from the event's StartTime to its
        /// EndTime.
        /// </summary>
        public DataSeries<DateTime, double> EventBand2 => ExtractEventBand2(
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        public DataSeries<DateTime, double> Vario1 => MapTrackHelper.ExtractVario(
            twoPilotEvent.Track1,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        public DataSeries<DateTime, double> Vario2 => MapTrackHelper.ExtractVario(
            twoPilotEvent.Track2,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        /// <summary>
        /// ViewAngle2 passes the same two tracks in the opposite order, so each series is seen from
        /// the other pilot's position.
        /// </summary>
        public DataSeries<DateTime, double> ViewAngle1 => MapTrackHelper.ExtractViewAngle(
            twoPilotEvent.Track1,
            twoPilotEvent.Track2,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        public DataSeries<DateTime, double> ViewAngle2 => MapTrackHelper.ExtractViewAngle(
            twoPilotEvent.Track2,
            twoPilotEvent.Track1,
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));

        /// <summary>
        /// The three bands split the axis into not visible (narrow angle to 90), margin (wide to
        /// narrow) and visible (0 to wide). They meet without overlap only when
        /// BalloonViewAngleWide is no greater than BalloonViewAngleNarrow.
        /// </summary>
        public DataSeries<DateTime, double> ViewAngleNotVisBand => ExtractViewAngleBand(
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            SettingsManager.Instance.NearmissSettings.BalloonViewAngleNarrow, 
            90);

        public DataSeries<DateTime, double> ViewAngleMarginBand => ExtractViewAngleBand(
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            SettingsManager.Instance.NearmissSettings.BalloonViewAngleWide,
            SettingsManager.Instance.NearmissSettings.BalloonViewAngleNarrow);

        public DataSeries<DateTime, double> ViewAngleVisBand => ExtractViewAngleBand(
            twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            twoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
            0,
            SettingsManager.Instance.NearmissSettings.BalloonViewAngleWide);

        /// <summary>
        /// Path.GetFileName drops the directory, so only the log file name is shown.
        /// </summary>
        public string Pilot1 => $"No {twoPilotEvent.Track1.PilotID} (LoggerID {twoPilotEvent.Track1.LoggerID}, {Path.GetFileName(twoPilotEvent.Track1.Filename)})";

        public string Pilot2 => $"No {twoPilotEvent.Track2.PilotID} (LoggerID {twoPilotEvent.Track2.LoggerID}, {Path.GetFileName(twoPilotEvent.Track2.Filename)})";

        /// <summary>
        /// "d" and "T" are the current culture's short date and long time patterns.
        /// </summary>
        public string Timeframe => $"{twoPilotEvent.StartTime:d} {twoPilotEvent.StartTime:T} to {twoPilotEvent.EndTime:T} loc.";

        /// <summary>
        /// N0 rounds the distances to whole metres, and N1 rounds the speed to one decimal.
        /// </summary>
        public string Extremes => $"Min distance 2D: {twoPilotEvent.MinDistance2d:N0}m, 3D: {twoPilotEvent.MinDistance3d:N0}m, Max vertical approach: {twoPilotEvent.MaxVertSpeed:N1}m/s";

        public string StartTrackTimeFormatted => this.twoPilotEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds).ToString("T");

        public string EndTrackTimeFormatted => this.TwoPilotEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds).ToString("T");


        /// <summary>
        /// Exactly one of the two penalty columns is 120 wide and the other is hidden at 0,
        /// depending on ShowReducedPenalty.
        /// </summary>
        public int PenaltyColumnWidth { get => (this.showReducedPenalty) ? 0 : 120; }

        public int ReducedPenaltyColumnWidth { get => (this.showReducedPenalty) ? 120 : 0; }

        public IReadOnlyList<GeoPath> TrackCorrelation
        {
            get
            {
                if (this.trackCorrelation == null)
                {
                    // The setting is read once here, so both loops use the same value.
                    int trackHighlightSeconds = SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds;
                    List<GeoPath> correlationLines = new List<GeoPath>();
                    // Walks backward from StartTime in 20-second steps while still inside the
                    // highlight span. With a setting of 50, lines fall at S, S-20 and S-40, and
                    // S-60 ends the loop. With a setting of 0, only StartTime itself is used.
                    for (DateTime t = twoPilotEvent.StartTime; t >= twoPilotEvent.StartTime.AddSeconds(-trackHighlightSeconds); t = t.AddSeconds(-TrackCorrelationInterval))
                    {
                        GeoPath path = MapTrackHelper.ExtractCorrelationPoints(twoPilotEvent.Track1, twoPilotEvent.Track2, t);
                        // A null result adds no line, so the list can be shorter than the number
                        // of steps.
                        if (path != null)
                        {
                            correlationLines.Add(path);
                        }
                    }
                    // Walks forward from EndTime the same way. When StartTime equals EndTime, that
                    // instant is visited by both loops and yields two lines.
                    for (DateTime t = twoPilotEvent.EndTime; t <= twoPilotEvent.EndTime.AddSeconds(trackHighlightSeconds); t = t.AddSeconds(TrackCorrelationInterval))
                    {
                        GeoPath path = MapTrackHelper.ExtractCorrelationPoints(twoPilotEvent.Track1, twoPilotEvent.Track2, t);

                        if (path != null)
                        {
                            correlationLines.Add(path);
                        }
                    }
                    this.trackCorrelation = correlationLines;
                }
                return this.trackCorrelation;
            }
        }

        /// <summary>
        /// Finds the lowest and highest QNH altitude in metres of every sample of both tracks
        /// inside the given window, and returns them as a constant band over the event's own times.
        /// If no sample falls in the window, lowest stays double.MaxValue and highest stays
        /// double.MinValue.
        /// </summary>
        private DataSeries<DateTime, double> ExtractEventBand(Track t1, Track t2, DateTime startTime, DateTime endTime)
        {
            double lowest = double.MaxValue;
            double highest = double.MinValue;
            DataSeries<DateTime, double> eventBand = new DataSeries<DateTime, double>();
            AltitudeMode altMode = new AltitudeMode("use", AltitudeMode.AltitudeUnit.Meter, AltitudeMode.AltitudeSource.QNH);

            foreach (Position p in t1.Points.Values)
            {
                if (p.LocalTime >= startTime && p.LocalTime <= endTime)
                {
                    // Each track's own instrument error and logger type are passed, so the two
                    // tracks are corrected separately before being compared.
                    double alt =
                        p.GetAltitudeMeter(altMode, twoPilotEvent.QNH, t1.InstrumentError, t1.LoggerType);
                    if (alt < lowest)
                    {
                        lowest = alt;
                    }
                    if (alt > highest)
                    {
                        highest = alt;
                    }
                }
            }
            foreach (Position p in t2.Points.Values)
            {
                if (p.LocalTime >= startTime && p.LocalTime <= endTime)
                {
                    double alt =
                        p.GetAltitudeMeter(altMode, twoPilotEvent.QNH, t2.InstrumentError, t2.LoggerType);
                    if (alt < lowest)
                    {
                        lowest = alt;
                    }
                    if (alt > highest)
                    {
                        highest = alt;
                    }
                }
            }
            // One point per second, both ends included. An event from 10:00:00 to 10:00:02 yields
            // three points.
            for (DateTime d = twoPilotEvent.StartTime; d <= twoPilotEvent.EndTime; d = d.AddSeconds(1))
            {
                Dictionary<object, double> values = new Dictionary<object, double>();
                values.Add(BandSeries.Lower, lowest);
                values.Add(BandSeries.Upper, highest);
                eventBand.Add(new MultiValuedDataPoint<DateTime, double>(d, values));
            }
            return eventBand;
        }

        /// <summary>
        /// The startTime and endTime parameters are not read; the loop runs over the event's own
        /// StartTime to EndTime.
        /// </summary>
        private DataSeries<DateTime, double> ExtractEventBand2(DateTime startTime, DateTime endTime)
        {
            DateTime time = twoPilotEvent.StartTime;
            DataSeries<DateTime, double> eventBand = new DataSeries<DateTime, double>();
            while (time <= twoPilotEvent.EndTime) {
                Dictionary<object, double> values = new Dictionary<object, double>();
                values.Add(BandSeries.Lower, 0);
                values.Add(BandSeries.Upper, 90);
                eventBand.Add(new MultiValuedDataPoint<DateTime, double>(time, values));
                time = time.AddSeconds(1);
            }
            return eventBand;
        }

        /// <summary>
        /// Returns a constant angle in degrees for every second from startTime to endTime. The
        /// angle is atan2(height, radius); a height of 10 and a radius of 10 give 45.
        /// </summary>
        private DataSeries<DateTime, double> CalcBalloonViewAngle(DateTime startTime, DateTime endTime, double balloonRadius, double balloonEquatorHeight) {
            DateTime time = startTime;
            DataSeries<DateTime, double> eventBand = new DataSeries<DateTime, double>();

            // viewAngle = arctan(height / width)
            double viewAngle = Math.Atan2(balloonEquatorHeight, balloonRadius) * 180 / Math.PI;

            while (time <= endTime) {
                eventBand.Add(time, viewAngle);
                time = time.AddSeconds(1);
            }

            return eventBand;
        }

        /// <summary>
        /// Builds a constant band from bottom to top with one point per second, both ends included.
        /// If startTime is later than endTime, the series is empty.
        /// </summary>
        private DataSeries<DateTime, double> ExtractViewAngleBand(DateTime startTime, DateTime endTime, double bottom, double top)
        {
            DateTime time = startTime;
            DataSeries<DateTime, double> eventBand = new DataSeries<DateTime, double>();
            while (time <= endTime)
            {
                Dictionary<object, double> values = new Dictionary<object, double>();
                values.Add(BandSeries.Lower, bottom);
                values.Add(BandSeries.Upper, top);
                eventBand.Add(new MultiValuedDataPoint<DateTime, double>(time, values));
                time = time.AddSeconds(1);
            }
            return eventBand;
        }
        /// <summary>
        /// Null unless a derived type overrides it.
        /// </summary>
        public virtual ListCollectionView ViolationsView => null;

        /// <summary>
        /// True only when a derived type returns a view.
        /// </summary>
        public bool HasViolations => this.ViolationsView != null;
    }
}
