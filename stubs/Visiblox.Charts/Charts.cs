// Stand-in for the Visiblox chart library, a renderer that no registry serves: only the members that
// Balloon Safety Analyzer calls. Charts hold their series and draw nothing; the trackball finds the
// points under the pointer's horizontal position.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visiblox.Charts
{
    public interface IDataPoint
    {
        object X { get; }
        object Y { get; }
    }

    public class DataPoint<TX, TY> : IDataPoint
    {
        public DataPoint(TX x, TY y)
        {
            X = x;
            Y = y;
        }

        public TX X { get; private set; }
        public TY Y { get; private set; }
        object IDataPoint.X => X;
        object IDataPoint.Y => Y;
    }

    /// <summary>
    /// A point with several named values, such as the lower and upper edge of a band.
    /// </summary>
    public class MultiValuedDataPoint<TX, TY> : IDataPoint
    {
        public MultiValuedDataPoint(TX x, IDictionary<object, TY> values)
        {
            X = x;
            Values = values;
        }

        public TX X { get; private set; }
        public IDictionary<object, TY> Values { get; private set; }
        object IDataPoint.X => X;
        object IDataPoint.Y => null;
    }

    public class DataSeries<TX, TY> : ObservableCollection<IDataPoint>
    {
        public void Add(TX x, TY y)
        {
            Add(new DataPoint<TX, TY>(x, y));
        }
    }

    public interface IChartSeries
    {
        IEnumerable<IDataPoint> DataSeries { get; }
    }

    public class LineSeries : FrameworkElement, IChartSeries
    {
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register(nameof(DataSeries), typeof(IEnumerable<IDataPoint>), typeof(LineSeries));

        public static readonly DependencyProperty LineStrokeProperty =
            DependencyProperty.Register(nameof(LineStroke), typeof(Brush), typeof(LineSeries));

        public IEnumerable<IDataPoint> DataSeries
        {
            get => (IEnumerable<IDataPoint>)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public Brush LineStroke
        {
            get => (Brush)GetValue(LineStrokeProperty);
            set => SetValue(LineStrokeProperty, value);
        }
    }

    public class BandSeries : LineSeries
    {
        public static readonly object Lower = "Lower";
        public static readonly object Upper = "Upper";

        public static readonly DependencyProperty AreaFillProperty =
            DependencyProperty.Register(nameof(AreaFill), typeof(Brush), typeof(BandSeries));

        public Brush AreaFill
        {
            get => (Brush)GetValue(AreaFillProperty);
            set => SetValue(AreaFillProperty, value);
        }
    }

    /// <summary>
    /// The series are its children, so they share its data context.
    /// </summary>
    public class Chart : Grid
    {
        private TrackballBehaviour behaviour;

        public Chart()
        {
            Background = Brushes.Transparent;
            MouseMove += (sender, e) => behaviour?.Track(e.GetPosition(this).X / Math.Max(1, ActualWidth));
        }

        public UIElementCollection Series => Children;

        public TrackballBehaviour Behaviour
        {
            get { return behaviour; }
            set { behaviour = value; }
        }
    }

    public class TrackballBehaviour : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<IChartSeries> Series { get; } = new List<IChartSeries>();

        public IEnumerable<IDataPoint> CurrentPoints { get; private set; }

        /// <summary>
        /// Takes for each series the point nearest to the time at that fraction of the time span
        /// of all series.
        /// </summary>
        internal void Track(double fraction)
        {
            long min = long.MaxValue, max = long.MinValue;
            foreach (IChartSeries series in Series)
                foreach (IDataPoint point in series.DataSeries ?? new IDataPoint[0])
                {
                    long ticks = ((DateTime)point.X).Ticks;
                    min = Math.Min(min, ticks);
                    max = Math.Max(max, ticks);
                }
            if (min > max) return;
            long target = min + (long)((max - min) * Math.Max(0, Math.Min(1, fraction)));
            var points = new List<IDataPoint>();
            foreach (IChartSeries series in Series)
            {
                IDataPoint nearest = null;
                foreach (IDataPoint point in series.DataSeries ?? new IDataPoint[0])
                    if (nearest == null || Math.Abs(((DateTime)point.X).Ticks - target) < Math.Abs(((DateTime)nearest.X).Ticks - target))
                        nearest = point;
                points.Add(nearest);
            }
            CurrentPoints = points;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentPoints)));
        }
    }
}
