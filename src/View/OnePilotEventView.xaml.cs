using System.Windows;
using Visiblox.Charts;

namespace Zenvator.BalloonLogger.BSA.View
{
    /// <summary>
    /// Report of a waypoint or absolute vertical speed event; its data context is a
    /// OnePilotEventViewModel.
    /// </summary>
    public partial class OnePilotEventView : Window
    {
        public OnePilotEventView()
        {
            TwoPilotEventView.AddReportResources(Resources);
            InitializeComponent();
            TrackballBehaviour trackball = new TrackballBehaviour();
            varioChart.Behaviour = trackball;
            VarioChartHover.Attach(varioChart, trackball, ShowVarioReadout, varioSeries);
        }

        private void ShowVarioReadout(VarioChartHoverReadout readout)
        {
            varioReadout.Text = readout.Time == null ? "" : string.Format("{0:T}  Pilot: {1:N1} m/s", readout.Time, readout.ValueAt(0));
        }
    }
}
