using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace Zenvator.BalloonLogger.BSA.Helper.GMap
{
    /// <summary>
    /// Adds routes, labels and the waypoint marker to a map's marker list.
    /// </summary>
    internal static class GMapRouteBuilder
    {
        /// <summary>
        /// A null or empty path adds nothing.
        /// </summary>
        public static void AddRoute(ICollection<GMapMarker> markers, GeoPath path, Brush brush, double thickness = 3, DoubleCollection dashArray = null)
        {
            if (path == null || path.Count == 0)
            {
                return;
            }

            GMapRoute route = new GMapRoute(path.Select(p => new PointLatLng(p.Latitude, p.Longitude)));
            route.Shape = new Path
            {
                Stroke = brush,
                StrokeThickness = thickness,
                StrokeDashArray = dashArray,
            };
            markers.Add(route);
        }

        public static void AddLabel(ICollection<GMapMarker> markers, GeoPoint point, string text, Brush brush)
        {
            GMapMarker label = new GMapMarker(new PointLatLng(point.Latitude, point.Longitude));
            label.Shape = new TextBlock
            {
                Text = text,
                Foreground = brush,
                Background = Brushes.White,
                FontWeight = FontWeights.Bold,
            };
            label.ZIndex = 10;
            markers.Add(label);
        }

        public static void AddWaypoint(ICollection<GMapMarker> markers, GeoPoint point, string name)
        {
            GMapMarker marker = new GMapMarker(new PointLatLng(point.Latitude, point.Longitude));
            StackPanel shape = new StackPanel { Orientation = Orientation.Horizontal };
            shape.Children.Add(new Ellipse { Width = 12, Height = 12, Fill = Brushes.Black, Stroke = Brushes.White, StrokeThickness = 2 });
            shape.Children.Add(new TextBlock { Text = name, FontWeight = FontWeights.Bold, Background = Brushes.White });
            marker.Shape = shape;
            // The circle's centre sits on the waypoint.
            marker.Offset = new Point(-6, -6);
            marker.ZIndex = 20;
            markers.Add(marker);
        }
    }
}
