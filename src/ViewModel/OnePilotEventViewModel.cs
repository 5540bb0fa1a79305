/*
 * Presents one event from a pilot's logger track for a report view: map state (centre, zoom,
 * overlay toggles) that raises OnPropertyChanged, and map paths and chart series derived from the
 * event's track. Paths and series cover either the event's own start–end window or that window
 * widened on both sides by the near-miss TrackHighlightSeconds setting. Track, ShortTrack,
 * WaypointLocation, MapCenter and the violations view are computed on first read and cached in
 * fields. EventTrack, the altitude, band and vario series, and the text properties are rebuilt on
 * every read. MapCenter falls back to WaypointLocation, which subclasses may override.
 */
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Visiblox.Charts;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    /// <summary>
    /// view model for one pilot events. 
    /// </summary>
    internal class OnePilotEventViewModel : ViewModelBase, IEventViewModel
    {
        /// <summary>
        /// Set once by the constructor; protected so subclasses can read the event when they
        /// override members.
        /// </summary>
        protected BusinessLogic.PointEvent pointEvent;
        private int mapZoomLevel = 17;
        private bool showAltitude = true;
        private bool showVariometer = true;

        protected Helper.GeoPoint? mapCenter;
        protected Helper.GeoPoint? waypointLocation;

        public OnePilotEventViewModel(BusinessLogic.PointEvent pointEvent)
        {
            this.pointEvent = pointEvent;
        }

        public BusinessLogic.PointEvent PointEvent
        {
            get { return pointEvent; }
        }

        public Helper.GeoPoint? MapCenter
        {
            get
            {
                // With no centre set, the first read stores WaypointLocation as the centre.
                // Assigning null later makes the next read fall back to it again.
                if (!mapCenter.HasValue)
                {
                    //use default position
                    mapCenter = WaypointLocation;
                }
                return mapCenter;
            }
            set
            {
                mapCenter = value;
                OnPropertyChanged("MapCenter");
            }
        }

        public int MapZoomLevel
        {
            get { return mapZoomLevel; }
            set
            {
                mapZoomLevel = value;
                OnPropertyChanged("MapZoomLevel");
            }
		}

        private bool showCustomMapOverlay;
        public bool ShowCustomMapOverlay
        {
            get { return showCustomMapOverlay; }
            set
            {
                showCustomMapOverlay = value;
                OnPropertyChanged("ShowCustomMapOverlay");
            }
        }

        public bool ShowAltitude
        {
            get { return showAltitude; }
            set
            {
                showAltitude = value;
                OnPropertyChanged("ShowAltitude");
            }
        }

        public bool ShowVariometer
        {
            get { return showVariometer; }
            set
            {
                showVariometer = value;
                OnPropertyChanged("ShowVariometer");
            }
        }

        //Not implemented in one pilot single plot
        public bool ShowViewAngle
        {
            // Always false, and the setter discards the value, so a two-way binding can write here
            // without effect.
            get { return false; }
            set { }
        }

        private Helper.GeoPath track;
        public Helper.GeoPath Track
        {
            get
            {
                // Extracted once from the whole track and reused on later reads.
                if (track == null)
                {
                    track = Helper.MapTrackHelper.ExtractTrack(pointEvent.Track);
                }
                return track;
            }
        }

        private Helper.GeoPath shortTrack;
        /// <summary>
        /// Gets the geo path highlight part of track
        /// </summary>
        public Helper.GeoPath ShortTrack
        {
            get
            {
                if (shortTrack == null)
                {
                    // The window is widened by the highlight seconds on both sides: with 30
                    // seconds and an event from 10:00:00 to 10:02:00, the path spans 09:59:30 to
                    // 10:02:30. The setting is read only on this first access, so a later change
                    // does not affect the cached path, unlike the series below, which read it on
                    // every access.
                    shortTrack = Helper.MapTrackHelper.ExtractTrack(pointEvent.Track,
                        pointEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                        pointEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));
                }
                return shortTrack;
            }
        }

        /// <summary>
        /// Gets the event geo path.
        /// </summary>
        public Helper.GeoPath EventTrack
        {
            get
            {
                // Not cached; each read extracts the path again over the exact event window,
                // without the highlight margin.
                return Helper.MapTrackHelper.ExtractTrack(pointEvent.Track, pointEvent.StartTime, pointEvent.EndTime);
            }
        }

        /// <summary>
        /// Gets the visible flag of the waypoint on the map .
        /// </summary>
        public Visibility WaypointVisible
        {
            get
            {
                if (pointEvent.Waypoint == null)
                {
                    // Hidden keeps the marker's layout space, where Collapsed would remove it.
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool ShowWaypointMarker
        {
            get
            {
                // Same test as WaypointVisible, given as a bool for bindings that need one.
                return pointEvent.Waypoint != null;
            }
        }


        public virtual Helper.GeoPoint WaypointLocation
        {
            get
            {
                if (!waypointLocation.HasValue)
                {
                    // Without a separate waypoint, the track point keyed by StartPid, where the
                    // event begins, serves as its location.
                    double lat = pointEvent.Track.Points[pointEvent.StartPid].Latitude;
                    double lon = pointEvent.Track.Points[pointEvent.StartPid].Longitude;
                    waypointLocation = new Helper.GeoPoint(lat, lon);
                }

                return waypointLocation.Value;
            }
        }
        /// <summary>
        /// Gets the altitude values.
        /// </summary>
        public DataSeries<DateTime, double> Altitude
        {
            get
            {
                // Uses the same widened window as ShortTrack and passes the event's QNH for the
                // altitude conversion.
                return Helper.MapTrackHelper.ExtractAltitude(pointEvent.Track,
                    pointEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                    pointEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                    pointEvent.QNH);
            }
        }

        public DataSeries<DateTime, double> EventAltitude
        {
            get
            {
                return Helper.MapTrackHelper.ExtractAltitude(pointEvent.Track, pointEvent.StartTime, pointEvent.EndTime, pointEvent.QNH);
            }
        }

        /// <summary>
        /// Gets the event altitudes band.
        /// </summary>
        /// <value>
        /// The event altitudes band.
        /// </value>
        public DataSeries<DateTime, double> EventBand
        {
            get
            {
                // The band's minimum and maximum are taken over the widened window, although
                // ExtractEventBand only plots it across the event itself.
                return ExtractEventBand(pointEvent.Track,
                    pointEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                    pointEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));
            }
        }
        /// <summary>
        /// Gets the variometer.
        /// </summary>
        /// <value>
        /// The variometer.
        /// </value>
        public DataSeries<DateTime, double> Vario
        {
            get
            {
                return Helper.MapTrackHelper.ExtractVario(pointEvent.Track,
                    pointEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds),
                    pointEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds));
            }
        }
        /// <summary>
        /// Gets the pilot.
        /// </summary>
        /// <value>
        /// The pilot.
        /// </value>
        public string Pilot
        {
            get
            {
                // Path.GetFileName drops the directory, giving for example "No 12 (LoggerID 3,
                // flight.igc)".
                return string.Format("No {0} (LoggerID {1}, {2})",
                    pointEvent.Track.PilotID,
                    pointEvent.Track.LoggerID,
                    Path.GetFileName(pointEvent.Track.Filename));
            }
        }
        /// <summary>
        /// Gets the time range for the complete event.
        /// </summary>
        /// <value>
        /// The time range.
        /// </value>
        public string Timeframe
        {
            // The date comes from the start time only; the end time is shown as a time of day.
            get { return string.Format("{0:d} {0:T} to {1:T} loc.", pointEvent.StartTime, pointEvent.EndTime); }
        }
        /// <summary>
        /// Gets the extremes.
        /// </summary>
        /// <value>
        /// The extremes.
        /// </value>
        public virtual string Extremes
        {
            get
            {
                // N0 rounds the distances to whole metres with group separators; N1 keeps one
                // decimal for the vertical speed.
                return string.Format("Min distance 2D: {0:N0}m, 3D: {1:N0}m, Max vertical speed: {2:N1}m/s",
                    pointEvent.MinDistance2d,
                    pointEvent.MinDistance3d,
                    pointEvent.MaxVertSpeed
                    );
            }
        }

        /// <summary>
        /// Gets the start trunk time.
        /// </summary>
        public string StartTrackTimeFormatted
        {
            get
            {
                // Same offset as the start of ShortTrack, so the label matches the highlighted
                // path.
                return pointEvent.StartTime.AddSeconds(-SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds).ToString("T");
            }
        }
        /// <summary>
        /// Gets the end trunk time.
        /// </summary>
        public string EndTrackTimeFormatted
        {
            get
            {
                return pointEvent.EndTime.AddSeconds(SettingsManager.Instance.NearmissSettings.TrackHighlightSeconds).ToString("T");
            }
        }

        /// <summary>
        /// Extracts the event band.
        /// </summary>
        private DataSeries<DateTime, double> ExtractEventBand(LoggerFileLib.Track t, DateTime startTime, DateTime endTime)
        {
            // Starting at the opposite extremes lets the first altitude in the window replace both
            // bounds. If no point falls in the window, the band keeps MaxValue and MinValue.
            double min = double.MaxValue;
            double max = Double.MinValue;
            DataSeries<DateTime, double> res = new DataSeries<DateTime, double>();
            // QNH altitude in meters, as the altitude series that the band is drawn over.
            LoggerFileLib.AltitudeMode altitudeMode = new LoggerFileLib.AltitudeMode("use",
                LoggerFileLib.AltitudeMode.AltitudeUnit.Meter,
                LoggerFileLib.AltitudeMode.AltitudeSource.QNH);


            foreach (LoggerFileLib.Position p in t.Points.Values)
            {
                // Both bounds are inclusive, so a point stamped exactly at startTime or endTime
                // counts.
                if (p.LocalTime >= startTime && p.LocalTime <= endTime)
                {
                    // Converted to QNH metres with the track's instrument error and logger type,
                    // so the band lines up with the altitude series.
                    double thisAlt = p.GetAltitudeMeter(altitudeMode, pointEvent.QNH, t.InstrumentError, t.LoggerType);
                    if (thisAlt < min) min = thisAlt;
                    if (thisAlt > max) max = thisAlt;
                }
            }

            // Emits one point per second from the event start to its end, inclusive: a 120-second
            // event gives 121 points, all with the same lower and upper bounds. If the start time
            // is after the end time, the series is empty.
            for (DateTime time = pointEvent.StartTime; time <= pointEvent.EndTime; time = time.AddSeconds(1))
            {
                // A new dictionary for each point, keyed by the BandSeries lower and upper
                // markers.
                Dictionary<object, double> altdic = new Dictionary<object, double>();
                altdic.Add(BandSeries.Lower, min);
                altdic.Add(BandSeries.Upper, max);
                res.Add(new MultiValuedDataPoint<DateTime, double>(time, altdic));
            }
            return res;
        }

        public bool HasViolations
        {
            get { return PointEvent.Violations.Count > 0; }
        }

        public virtual string Title
        {
            get
            {
                // Subclasses replace this text for their own report types.
                return "One Pilot Event Report";
            }
        }
        private CollectionViewSource violationsView;
        public ListCollectionView ViolationsView
        {
            get
            {
                if (violationsView == null)
                {
                    // Built once. The ObservableCollection is filled with a copy of the current
                    // Violations values, so entries added to the event later do not appear in this
                    // view.
                    violationsView = new CollectionViewSource();
                    ObservableCollection<LimitViolation> source = new ObservableCollection<LimitViolation>(this.PointEvent.Violations.Values);
                    violationsView.Source = source;
                    // Sorts by the nested Limit.Name property path of each violation, ascending.
                    violationsView.SortDescriptions.Add(new SortDescription("Limit.Name", ListSortDirection.Ascending));
                    
                }
                // For a list source, the CollectionViewSource's View is a ListCollectionView,
                // which this cast relies on.
                return (ListCollectionView)violationsView.View;
            }
        }
    }
}
