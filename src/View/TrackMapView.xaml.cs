/*
 * Hosts two stacked GMap controls: a base OpenStreetMap layer and an optional overlay fed by a
 * custom tile URL from settings. It keeps their position and zoom aligned and draws flight tracks,
 * endpoint labels and a waypoint as markers on whichever layer is on top. Every dependency
 * property shares one change callback: center and zoom changes are pushed into both maps, the
 * overlay toggle re-evaluates the overlay, and any other property rebuilds all markers. User pans
 * and zooms on the base map flow back into MapCenter and MapZoomLevel, and the suppressMapEvents
 * flag stops the resulting echo. The custom tile provider is only assigned once the overlay is
 * loaded, visible and sized; otherwise it is retried through the dispatcher or the overlay's
 * Loaded event.
 */
namespace Zenvator.BalloonLogger.BSA.View
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using GMap.NET;
    using GMap.NET.WindowsPresentation;

    using Zenvator.BalloonLogger.BSA.BusinessLogic;
    using Zenvator.BalloonLogger.BSA.Helper;
    using Zenvator.BalloonLogger.BSA.Helper.GMap;

    /// <summary>
    /// MVVM-shared map host: owns lat/lon center, zoom, and the two <see cref="GMapControl"/> instances
    /// (base + optional custom-tile layer).
    /// </summary>
    public partial class TrackMapView : UserControl
    {
        /// <summary>
        /// Nullable so that a null center leaves both maps where they are. It binds two-way by
        /// default, so user pans reach the bound source.
        /// </summary>
        public static readonly DependencyProperty MapCenterProperty =
            DependencyProperty.Register(
                nameof(MapCenter),
                typeof(GeoPoint?),
                typeof(TrackMapView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMapViewPropertyChanged));

        /// <summary>
        /// Defaults to 17 and binds two-way by default. ApplyZoomToMaps clamps values below 1 to 1;
        /// values above the controls' MaxZoom of 20 are not clamped here.
        /// </summary>
        public static readonly DependencyProperty MapZoomLevelProperty =
            DependencyProperty.Register(
                nameof(MapZoomLevel),
                typeof(int),
                typeof(TrackMapView),
                new FrameworkPropertyMetadata(17, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMapViewPropertyChanged));

        /// <summary>
        /// Showing the overlay also needs a custom tile source configured in settings; see
        /// IsCustomOverlayActive.
        /// </summary>
        public static readonly DependencyProperty ShowCustomOverlayProperty =
            DependencyProperty.Register(
                nameof(ShowCustomOverlay),
                typeof(bool),
                typeof(TrackMapView),
                new PropertyMetadata(false, OnMapViewPropertyChanged));

        /// <summary>
        /// Chooses which group of track properties RefreshRoutes reads: the numbered pilot 1 and
        /// pilot 2 ones when true, the unnumbered ones when false.
        /// </summary>
        public static readonly DependencyProperty IsTwoPilotModeProperty =
            DependencyProperty.Register(
                nameof(IsTwoPilotMode),
                typeof(bool),
                typeof(TrackMapView),
                new PropertyMetadata(true, OnMapViewPropertyChanged));

        /// <summary>
        /// Track, ShortTrack and EventTrack for each pilot are read only in two-pilot mode.
        /// </summary>
        public static readonly DependencyProperty Track1Property =
            DependencyProperty.Register(nameof(Track1), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty Track2Property =
            DependencyProperty.Register(nameof(Track2), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty ShortTrack1Property =
            DependencyProperty.Register(nameof(ShortTrack1), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty ShortTrack2Property =
            DependencyProperty.Register(nameof(ShortTrack2), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EventTrack1Property =
            DependencyProperty.Register(nameof(EventTrack1), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EventTrack2Property =
            DependencyProperty.Register(nameof(EventTrack2), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        /// <summary>
        /// Untyped so any collection can be bound; RefreshRoutes casts each item with as, so an
        /// item that is not a GeoPath is passed on as null.
        /// </summary>
        public static readonly DependencyProperty CorrelationPathsProperty =
            DependencyProperty.Register(nameof(CorrelationPaths), typeof(IEnumerable), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        /// <summary>
        /// Single-pilot counterparts of the numbered tracks, read only when IsTwoPilotMode is
        /// false.
        /// </summary>
        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.Register(nameof(Track), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty ShortTrackProperty =
            DependencyProperty.Register(nameof(ShortTrack), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EventTrackProperty =
            DependencyProperty.Register(nameof(EventTrack), typeof(GeoPath), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        /// <summary>
        /// The waypoint is drawn only in single-pilot mode, and only when WaypointVisible is true
        /// and the location is not null.
        /// </summary>
        public static readonly DependencyProperty WaypointLocationProperty =
            DependencyProperty.Register(nameof(WaypointLocation), typeof(GeoPoint?), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty WaypointNameProperty =
            DependencyProperty.Register(nameof(WaypointName), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty WaypointVisibleProperty =
            DependencyProperty.Register(nameof(WaypointVisible), typeof(bool), typeof(TrackMapView), new PropertyMetadata(false, OnMapViewPropertyChanged));

        /// <summary>
        /// Pilot labels placed at the first or last point of the matching short track; null or
        /// empty text draws nothing.
        /// </summary>
        public static readonly DependencyProperty StartLabel1Property =
            DependencyProperty.Register(nameof(StartLabel1), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EndLabel1Property =
            DependencyProperty.Register(nameof(EndLabel1), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty StartLabel2Property =
            DependencyProperty.Register(nameof(StartLabel2), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EndLabel2Property =
            DependencyProperty.Register(nameof(EndLabel2), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        /// <summary>
        /// Single-pilot start and end labels, anchored on ShortTrack.
        /// </summary>
        public static readonly DependencyProperty StartLabelProperty =
            DependencyProperty.Register(nameof(StartLabel), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        public static readonly DependencyProperty EndLabelProperty =
            DependencyProperty.Register(nameof(EndLabel), typeof(string), typeof(TrackMapView), new PropertyMetadata(null, OnMapViewPropertyChanged));

        /// <summary>
        /// When true, skips push back to <see cref="MapCenter"/>/<see cref="MapZoomLevel"/> from pan/zoom events (avoids ping-pong).
        /// </summary>
        private bool suppressMapEvents;
        /// <summary>
        /// The map fields come from the XAML, so InitializeComponent must run first. The Loaded
        /// handler is attached before InitializeMaps so that the overlay provider gets another
        /// chance once the overlay is actually in the visual tree.
        /// </summary>
        public TrackMapView()
        {
            this.InitializeComponent();
            this.overlayMap.Loaded += this.OverlayMap_OnLoaded;
            this.InitializeMaps();
        }

        /// <summary>
        /// Covers an overlay that becomes loaded after UpdateOverlayVisibility has already run.
        /// ApplyOverlayProvider still requires a non-zero size, so if the overlay has no size yet
        /// this does nothing.
        /// </summary>
        private void OverlayMap_OnLoaded(object sender, RoutedEventArgs e)
        {
            BSASettings settings = SettingsManager.Instance.NearmissSettings;
            if (this.IsCustomOverlayActive(settings))
            {
                this.ApplyOverlayProvider(settings);
            }
        }

        /// <summary>
        /// Bindings call SetValue directly and bypass these wrappers, so all reactions live in
        /// OnMapViewPropertyChanged, not in the setters.
        /// </summary>
        public GeoPoint? MapCenter
        {
            get => (GeoPoint?)this.GetValue(MapCenterProperty);
            set => this.SetValue(MapCenterProperty, value);
        }

        public int MapZoomLevel
        {
            get => (int)this.GetValue(MapZoomLevelProperty);
            set => this.SetValue(MapZoomLevelProperty, value);
        }

        public bool ShowCustomOverlay
        {
            get => (bool)this.GetValue(ShowCustomOverlayProperty);
            set => this.SetValue(ShowCustomOverlayProperty, value);
        }

        public bool IsTwoPilotMode
        {
            get => (bool)this.GetValue(IsTwoPilotModeProperty);
            set => this.SetValue(IsTwoPilotModeProperty, value);
        }

        public GeoPath Track1
        {
            get => (GeoPath)this.GetValue(Track1Property);
            set => this.SetValue(Track1Property, value);
        }

        public GeoPath Track2
        {
            get => (GeoPath)this.GetValue(Track2Property);
            set => this.SetValue(Track2Property, value);
        }

        public GeoPath ShortTrack1
        {
            get => (GeoPath)this.GetValue(ShortTrack1Property);
            set => this.SetValue(ShortTrack1Property, value);
        }

        public GeoPath ShortTrack2
        {
            get => (GeoPath)this.GetValue(ShortTrack2Property);
            set => this.SetValue(ShortTrack2Property, value);
        }

        public GeoPath EventTrack1
        {
            get => (GeoPath)this.GetValue(EventTrack1Property);
            set => this.SetValue(EventTrack1Property, value);
        }

        public GeoPath EventTrack2
        {
            get => (GeoPath)this.GetValue(EventTrack2Property);
            set => this.SetValue(EventTrack2Property, value);
        }

        public IEnumerable CorrelationPaths
        {
            get => (IEnumerable)this.GetValue(CorrelationPathsProperty);
            set => this.SetValue(CorrelationPathsProperty, value);
        }

        public GeoPath Track
        {
            get => (GeoPath)this.GetValue(TrackProperty);
            set => this.SetValue(TrackProperty, value);
        }

        public GeoPath ShortTrack
        {
            get => (GeoPath)this.GetValue(ShortTrackProperty);
            set => this.SetValue(ShortTrackProperty, value);
        }

        public GeoPath EventTrack
        {
            get => (GeoPath)this.GetValue(EventTrackProperty);
            set => this.SetValue(EventTrackProperty, value);
        }

        public GeoPoint? WaypointLocation
        {
            get => (GeoPoint?)this.GetValue(WaypointLocationProperty);
            set => this.SetValue(WaypointLocationProperty, value);
        }

        public string WaypointName
        {
            get => (string)this.GetValue(WaypointNameProperty);
            set => this.SetValue(WaypointNameProperty, value);
        }

        public bool WaypointVisible
        {
            get => (bool)this.GetValue(WaypointVisibleProperty);
            set => this.SetValue(WaypointVisibleProperty, value);
        }

        public string StartLabel1
        {
            get => (string)this.GetValue(StartLabel1Property);
            set => this.SetValue(StartLabel1Property, value);
        }

        public string EndLabel1
        {
            get => (string)this.GetValue(EndLabel1Property);
            set => this.SetValue(EndLabel1Property, value);
        }

        public string StartLabel2
        {
            get => (string)this.GetValue(StartLabel2Property);
            set => this.SetValue(StartLabel2Property, value);
        }

        public string EndLabel2
        {
            get => (string)this.GetValue(EndLabel2Property);
            set => this.SetValue(EndLabel2Property, value);
        }

        public string StartLabel
        {
            get => (string)this.GetValue(StartLabelProperty);
            set => this.SetValue(StartLabelProperty, value);
        }

        public string EndLabel
        {
            get => (string)this.GetValue(EndLabelProperty);
            set => this.SetValue(EndLabelProperty, value);
        }

        /// <summary>
        /// Single callback for every property of this control. It also fires when the pan and zoom
        /// handlers write MapCenter or MapZoomLevel back, which pushes the same values into both
        /// maps under suppression.
        /// </summary>
        private static void OnMapViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TrackMapView view = (TrackMapView)d;
            if (e.Property == MapCenterProperty)
            {
                view.ApplyCenterToMaps();
                return;
            }

            if (e.Property == MapZoomLevelProperty)
            {
                view.ApplyZoomToMaps();
                return;
            }

            // UpdateOverlayVisibility ends with RefreshRoutes, because the markers must move to
            // the layer that is now on top.
            if (e.Property == ShowCustomOverlayProperty)
            {
                view.UpdateOverlayVisibility();
                return;
            }

            // Any track, label, waypoint or mode change clears and redraws every marker rather
            // than patching the one that changed.
            view.RefreshRoutes();
        }

        private void InitializeMaps()
        {
            // GMaps.Instance is a process-wide singleton, so this mode applies to every GMap
            // control in the application, not just this view.
            GMaps.Instance.Mode = AccessMode.ServerAndCache;
            GMaps.Instance.CacheOnIdleRead = false;

            this.ConfigureMapControl(this.baseMap);
            this.ConfigureMapControl(this.overlayMap);

            // The overlay gets no provider here; ApplyOverlayProvider assigns it later from the
            // settings URL.
            this.baseMap.MapProvider = GMapProviderFactory.OpenStreetMap;

            // Only the base map's events are observed; the overlay is always a follower and its
            // own changes are not reported back.
            this.baseMap.OnPositionChanged += this.BaseMap_OnPositionChanged;
            this.baseMap.OnMapZoomChanged += this.BaseMap_OnMapZoomChanged;

            // Base map pan/zoom is mirrored to the custom-tile overlay so both layers stay aligned.
            this.ApplyCenterToMaps();
            // With default values, MapCenter is still null at this point, so the center step does
            // nothing and only zoom 17 is applied.
            this.ApplyZoomToMaps();
            // Also draws the initial markers through RefreshRoutes, before any binding has
            // delivered data.
            this.UpdateOverlayVisibility();
        }

        /// <summary>
        /// Both maps get the same limits (zoom 1 to 20), so a zoom mirrored from one map is always
        /// valid on the other.
        /// </summary>
        private void ConfigureMapControl(GMapControl map)
        {
            map.CanDragMap = true;
            map.DragButton = System.Windows.Input.MouseButton.Left;
            map.MouseWheelZoomType = MouseWheelZoomType.MousePositionAndCenter;
            map.ShowCenter = false;
            map.MinZoom = 1;
            map.MaxZoom = 20;
        }

        /// <summary>
        /// Shows and configures the overlay that hosts custom OSM-compatible tiles when enabled in settings.
        /// </summary>
        private void UpdateOverlayVisibility()
        {
            // Settings are read fresh on each call, so a changed tile URL or color takes effect
            // the next time this runs.
            BSASettings settings = SettingsManager.Instance.NearmissSettings;
            bool useCustomOverlay = this.IsCustomOverlayActive(settings);
            if (useCustomOverlay)
            {
                this.overlayMap.Visibility = Visibility.Visible;
                // Aligns the overlay to the base view before tiles are requested, so the first
                // tiles load at the right place.
                this.SyncOverlayFromBase();
                this.ScheduleOverlayProviderRefresh(settings);
            }
            else
            {
                // A collapsed overlay has no size, so IsOverlayMapReadyForTiles returns false
                // until it is shown again.
                this.overlayMap.Visibility = Visibility.Collapsed;
            }

            this.RefreshRoutes();
        }

        /// <summary>
        /// Re-applies custom tiles after layout; on first open the overlay has no size yet so tiles never requested.
        /// </summary>
        private void ScheduleOverlayProviderRefresh(BSASettings settings)
        {
            // The check is repeated here because the method can be called on its own.
            if (!this.IsCustomOverlayActive(settings))
            {
                return;
            }

            if (this.IsOverlayMapReadyForTiles())
            {
                this.ApplyOverlayProvider(settings);
                return;
            }

            // Loaded priority runs after layout, when the overlay normally has a size. Both the
            // overlay check and ApplyOverlayProvider's size check are repeated, because the toggle
            // may have been switched off by then or the size may still be zero.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (this.IsCustomOverlayActive(settings))
                {
                    this.ApplyOverlayProvider(settings);
                }
            }));
        }

        /// <summary>
        /// All three conditions must hold. IsVisible is false when any ancestor is hidden, even if
        /// the overlay itself is Visible.
        /// </summary>
        private bool IsOverlayMapReadyForTiles()
        {
            if (!this.overlayMap.IsLoaded || !this.overlayMap.IsVisible)
            {
                return false;
            }

            return this.overlayMap.ActualWidth > 0 && this.overlayMap.ActualHeight > 0;
        }

        /// <summary>
        /// Guards are repeated so the method can be called directly from the Loaded handler and the
        /// dispatched callback.
        /// </summary>
        private void ApplyOverlayProvider(BSASettings settings)
        {
            if (!this.IsCustomOverlayActive(settings))
            {
                return;
            }

            if (!this.IsOverlayMapReadyForTiles())
            {
                return;
            }

            // The provider comes from the factory for the current settings URL each time the
            // overlay is shown.
            this.overlayMap.MapProvider = GMapProviderFactory.GetCustomProvider(settings.CustomMapTilesUrl);
            // Re-syncs after the provider change so the new tiles render at the base view, then
            // forces a redraw.
            this.SyncOverlayFromBase();
            this.overlayMap.InvalidateVisual();
        }

        /// <summary>
        /// Both the view-level toggle and the settings must agree. For example, ShowCustomOverlay
        /// true with no custom source configured gives false, so the base map is used.
        /// </summary>
        private bool IsCustomOverlayActive(BSASettings settings)
        {
            return this.ShowCustomOverlay && GMapProviderFactory.IsCustomConfigured(settings);
        }

        private void ApplyCenterToMaps()
        {
            if (this.MapCenter == null)
            {
                return;
            }

            GeoPoint geo = this.MapCenter.Value;
            var center = new PointLatLng(geo.Latitude, geo.Longitude);

            // The flag is raised so that BaseMap_OnPositionChanged ignores the move this
            // assignment causes and does not write MapCenter again.
            this.suppressMapEvents = true;
            this.baseMap.Position = center;
            this.overlayMap.Position = center;
            this.suppressMapEvents = false;
        }

        /// <summary>
        /// For example, a bound value of 0 or -3 becomes 1 on both maps; the MapZoomLevel property
        /// itself is not rewritten.
        /// </summary>
        private void ApplyZoomToMaps()
        {
            int zoom = this.MapZoomLevel;
            if (zoom < 1)
            {
                zoom = 1;
            }

            this.suppressMapEvents = true;
            this.baseMap.Zoom = zoom;
            this.overlayMap.Zoom = zoom;
            this.suppressMapEvents = false;
        }

        /// <summary>
        /// A user pan: mirror the position to the overlay, then publish it. Publishing triggers
        /// ApplyCenterToMaps, which sets the same position again under suppression.
        /// </summary>
        private void BaseMap_OnPositionChanged(PointLatLng point)
        {
            if (this.suppressMapEvents)
            {
                return;
            }

            this.suppressMapEvents = true;
            this.overlayMap.Position = point;
            this.suppressMapEvents = false;

            // Written after the flag is cleared, so the property callback runs normally and sets
            // its own suppression.
            this.MapCenter = new GeoPoint(point.Lat, point.Lng);
        }

        private void BaseMap_OnMapZoomChanged()
        {
            if (this.suppressMapEvents)
            {
                return;
            }

            // GMap zoom is a double and the cast truncates. For example, if MapZoomLevel was 13
            // and the base reaches 14.7, the overlay first gets 14.7, then MapZoomLevel becomes 14
            // and its callback sets both maps to 14. If the truncated value equals the current
            // property value, no callback fires and the fractional zoom stays.
            int zoom = (int)this.baseMap.Zoom;

            this.suppressMapEvents = true;
            this.overlayMap.Zoom = this.baseMap.Zoom;
            this.suppressMapEvents = false;

            this.MapZoomLevel = zoom;
        }

        /// <summary>
        /// Copies the base map position and zoom to the overlay.
        /// </summary>
        private void SyncOverlayFromBase()
        {
            // Suppression keeps these writes from being published as user changes.
            this.suppressMapEvents = true;
            this.overlayMap.Position = this.baseMap.Position;
            this.overlayMap.Zoom = this.baseMap.Zoom;
            this.suppressMapEvents = false;
        }

        /// <summary>
        /// Rebuilds GMap route overlays from dependency-backed pilot tracks, correlation segments, and endpoint labels.
        /// Routes are drawn into the overlay map when custom tiles are shown, otherwise into the base map.
        /// </summary>
        private void RefreshRoutes()
        {
            // Returns if the map field has not been assigned yet.
            if (this.baseMap == null)
            {
                return;
            }

            // Both layers are cleared, not just the current target, so toggling the overlay moves
            // the markers instead of leaving copies on the hidden layer.
            this.baseMap.Markers.Clear();
            this.overlayMap.Markers.Clear();

            BSASettings settings = SettingsManager.Instance.NearmissSettings;
            bool useCustomOverlay = this.IsCustomOverlayActive(settings);
            // Uses the same test as UpdateOverlayVisibility, so markers always go to the visible
            // top layer.
            ICollection<GMapMarker> markers = useCustomOverlay ? this.overlayMap.Markers : this.baseMap.Markers;

            // Brushes are rebuilt from the settings colors on each refresh, so color changes in
            // settings show on the next redraw.
            var pilot1Brush = new SolidColorBrush(settings.Pilot1Color);
            var pilot2Brush = new SolidColorBrush(settings.Pilot2Color);
            var correlationBrush = new SolidColorBrush(settings.TimeCorrelationColor);

            // Dash patterns: the full tracks use {1,1} and the correlation paths use {2,2}. The
            // short tracks use the builder's default style, and the event tracks pass 5 instead of
            // 1 as the numeric argument.
            var dottedRoute = new DoubleCollection { 1, 1 };
            var dottedEvent = new DoubleCollection { 2, 2 };

            // In two-pilot mode, each pilot's full, short and event tracks are drawn in that
            // pilot's color.
            if (this.IsTwoPilotMode)
            {
                GMapRouteBuilder.AddRoute(markers, this.Track1, pilot1Brush, 1, dottedRoute);
                GMapRouteBuilder.AddRoute(markers, this.ShortTrack1, pilot1Brush);
                GMapRouteBuilder.AddRoute(markers, this.EventTrack1, pilot1Brush, 5);

                GMapRouteBuilder.AddRoute(markers, this.Track2, pilot2Brush, 1, dottedRoute);
                GMapRouteBuilder.AddRoute(markers, this.ShortTrack2, pilot2Brush);
                GMapRouteBuilder.AddRoute(markers, this.EventTrack2, pilot2Brush, 5);

                // A null collection draws no correlation paths.
                if (this.CorrelationPaths != null)
                {
                    foreach (object item in this.CorrelationPaths)
                    {
                        GeoPath path = item as GeoPath;
                        GMapRouteBuilder.AddRoute(markers, path, correlationBrush, 1, dottedEvent);
                    }
                }

                // Labels are anchored on the short tracks, not the full ones, so a pilot with no
                // short track gets no labels.
                this.AddEndpointLabel(markers, this.ShortTrack1, this.StartLabel1, pilot1Brush);
                this.AddEndpointLabel(markers, this.ShortTrack1, this.EndLabel1, pilot1Brush, useLastPoint: true);
                this.AddEndpointLabel(markers, this.ShortTrack2, this.StartLabel2, pilot2Brush);
                this.AddEndpointLabel(markers, this.ShortTrack2, this.EndLabel2, pilot2Brush, useLastPoint: true);

                // Returning here means the unnumbered tracks and the waypoint are never drawn in
                // two-pilot mode.
                return;
            }

            // Single-pilot mode draws with the pilot 2 color.
            GMapRouteBuilder.AddRoute(markers, this.Track, pilot2Brush, 1, dottedRoute);
            GMapRouteBuilder.AddRoute(markers, this.ShortTrack, pilot2Brush);
            GMapRouteBuilder.AddRoute(markers, this.EventTrack, pilot2Brush, 5);

            this.AddEndpointLabel(markers, this.ShortTrack, this.StartLabel, pilot2Brush);
            this.AddEndpointLabel(markers, this.ShortTrack, this.EndLabel, pilot2Brush, useLastPoint: true);

            if (this.WaypointVisible && this.WaypointLocation != null)
            {
                GMapRouteBuilder.AddWaypoint(markers, this.WaypointLocation.Value, this.WaypointName);
            }
        }

        /// <summary>
        /// Skips a null or empty path and null or empty text. For example, with a three-point path,
        /// the start label goes at path[0] and the end label (useLastPoint) at path[2].
        /// </summary>
        private void AddEndpointLabel(ICollection<GMapMarker> markers, GeoPath path, string text, Brush brush, bool useLastPoint = false)
        {
            if (path == null || path.Count == 0 || string.IsNullOrEmpty(text))
            {
                return;
            }

            GeoPoint point = useLastPoint ? path[path.Count - 1] : path[0];
            GMapRouteBuilder.AddLabel(markers, point, text, brush);
        }
    }
}
