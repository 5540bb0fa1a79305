using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Visiblox.Charts;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace Zenvator.BalloonLogger.BSA.View
{
    /// <summary>
    /// Report of a near miss or proximity event; its data context is a TwoPilotEventViewModel.
    /// </summary>
    public partial class TwoPilotEventView : Window
    {
        public TwoPilotEventView()
        {
            AddReportResources(Resources);
            InitializeComponent();
            TrackballBehaviour trackball = new TrackballBehaviour();
            varioChart.Behaviour = trackball;
            VarioChartHover.Attach(varioChart, trackball, ShowVarioReadout, vario1Series, vario2Series);
        }

        /// <summary>
        /// The settings' colours and the converter that both report windows use.
        /// </summary>
        internal static void AddReportResources(ResourceDictionary resources)
        {
            BSASettings settings = SettingsManager.Instance.NearmissSettings;
            resources["Pilot1Brush"] = new SolidColorBrush(settings.Pilot1Color);
            resources["Pilot2Brush"] = new SolidColorBrush(settings.Pilot2Color);
            resources["HighlightBrush"] = new SolidColorBrush(settings.EventHighlightColor);
            resources["BoolToVisibility"] = new BooleanToVisibilityConverter();
        }

        private void ShowVarioReadout(VarioChartHoverReadout readout)
        {
            varioReadout.Text = readout.Time == null ? ""
                : string.Format("{0:T}  Pilot 1: {1:N1} m/s  Pilot 2: {2:N1} m/s", readout.Time, readout.ValueAt(0), readout.ValueAt(1));
        }
    }
}
