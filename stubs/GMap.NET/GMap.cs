// Stand-in for the GMap.NET map control library, a renderer that no registry serves: only the
// members that Balloon Safety Analyzer calls. It keeps position, zoom, provider and markers, and
// draws and downloads nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GMap.NET.MapProviders;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }
        public long Y { get; set; }
    }

    public enum AccessMode { ServerOnly, ServerAndCache, CacheOnly }

    public enum MouseWheelZoomType { MousePositionAndCenter, MousePositionWithoutCenter, ViewCenter }

    public class GMaps
    {
        public static GMaps Instance { get; } = new GMaps();
        public AccessMode Mode { get; set; }
        public bool CacheOnIdleRead { get; set; }
    }

    public abstract class PureImage
    {
    }

    public abstract class PureProjection
    {
    }
}

namespace GMap.NET.Projections
{
    public class MercatorProjection : PureProjection
    {
        public static readonly MercatorProjection Instance = new MercatorProjection();
    }
}

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        public static string UserAgent { get; set; }

        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract PureProjection Projection { get; }
        public abstract GMapProvider[] Overlays { get; }
        public abstract PureImage GetTileImage(GPoint pos, int zoom);

        /// <summary>
        /// The stand-in downloads no tiles, so there is no image.
        /// </summary>
        protected PureImage GetTileImageUsingHttp(string url)
        {
            return null;
        }
    }

    public class OpenStreetMapProvider : GMapProvider
    {
        private static readonly Guid id = new Guid("0521335C-92EC-47A8-98A5-6FD333DDA9C0");

        public override Guid Id => id;
        public override string Name => "OpenStreetMap";
        public override PureProjection Projection => Projections.MercatorProjection.Instance;
        public override GMapProvider[] Overlays => new GMapProvider[] { this };

        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            return GetTileImageUsingHttp(string.Format("https://tile.openstreetmap.org/{0}/{1}/{2}.png", zoom, pos.X, pos.Y));
        }
    }

    public static class GMapProviders
    {
        public static readonly OpenStreetMapProvider OpenStreetMap = new OpenStreetMapProvider();
    }
}

namespace GMap.NET.WindowsPresentation
{
    public delegate void PositionChanged(PointLatLng point);

    public delegate void MapZoomChanged();

    public class GMapMarker
    {
        public GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public PointLatLng Position { get; set; }
        public UIElement Shape { get; set; }
        public Point Offset { get; set; }
        public int ZIndex { get; set; }
    }

    public class GMapRoute : GMapMarker
    {
        public GMapRoute(IEnumerable<PointLatLng> points)
            : base(default(PointLatLng))
        {
            Points = new List<PointLatLng>(points);
            if (Points.Count > 0) Position = Points[0];
        }

        public List<PointLatLng> Points { get; private set; }
    }

    public class GMapControl : Control
    {
        private PointLatLng position;
        private double zoom;

        public bool CanDragMap { get; set; }
        public MouseButton DragButton { get; set; }
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public bool ShowCenter { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; } = 17;
        public GMapProvider MapProvider { get; set; }
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        public event PositionChanged OnPositionChanged;
        public event MapZoomChanged OnMapZoomChanged;

        public PointLatLng Position
        {
            get { return position; }
            set
            {
                position = value;
                OnPositionChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Kept within MinZoom and MaxZoom.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set
            {
                double newZoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (newZoom == zoom) return;
                zoom = newZoom;
                OnMapZoomChanged?.Invoke();
            }
        }
    }
}
