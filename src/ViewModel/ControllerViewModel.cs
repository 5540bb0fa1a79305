using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.IGC;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    internal enum AnalysisKind { Nearmiss, AbsVertical, Waypoint, Proximity }

    /// <summary>
    /// View model of the main window: the track files, the chosen analysis and its inputs, the run
    /// of SafetyProcessor and its events, the settings and the update check.
    /// </summary>
    internal class ControllerViewModel : ViewModelBase
    {
        private AnalysisKind analysis;
        private string waypointFilename;
        private List<Waypoint> waypoints = new List<Waypoint>();
        private IList<Waypoint> selectedWaypoints = new List<Waypoint>();
        private string referenceTrackFile;
        private DateTime proximityStart = DateTime.Today;
        private int proximityDuration = 600;
        private int proximityDistance = 100;
        private int progress;
        private bool isIdle = true;
        private string status;
        private string updateMessage;

        public ControllerViewModel()
        {
            VersionManager versionManager = new VersionManager();
            versionManager.UpdateCheckCompleted += VersionManager_UpdateCheckCompleted;
            versionManager.CheckUpgradeBackground();
        }

        public string Title
        {
            get { return "Balloon Safety Analyzer " + VersionManager.GetVersion(); }
        }

        public BSASettings Settings
        {
            get { return SettingsManager.Instance.NearmissSettings; }
        }

        public ObservableCollection<string> TrackFiles { get; } = new ObservableCollection<string>();

        public Array Analyses
        {
            get { return Enum.GetValues(typeof(AnalysisKind)); }
        }

        public AnalysisKind Analysis
        {
            get { return analysis; }
            set
            {
                analysis = value;
                OnPropertyChanged("Analysis");
                OnPropertyChanged("IsWaypointAnalysis");
                OnPropertyChanged("IsProximityAnalysis");
            }
        }

        public bool IsWaypointAnalysis
        {
            get { return analysis == AnalysisKind.Waypoint; }
        }

        public bool IsProximityAnalysis
        {
            get { return analysis == AnalysisKind.Proximity; }
        }

        public string WaypointFilename
        {
            get { return waypointFilename; }
            private set { waypointFilename = value; OnPropertyChanged("WaypointFilename"); }
        }

        public List<Waypoint> Waypoints
        {
            get { return waypoints; }
            private set { waypoints = value; OnPropertyChanged("Waypoints"); }
        }

        /// <summary>
        /// The waypoints that the waypoint analysis checks; the view sets them from its list.
        /// </summary>
        public IList<Waypoint> SelectedWaypoints
        {
            get { return selectedWaypoints; }
            set { selectedWaypoints = value; }
        }

        public string ReferenceTrackFile
        {
            get { return referenceTrackFile; }
            set { referenceTrackFile = value; OnPropertyChanged("ReferenceTrackFile"); }
        }

        /// <summary>
        /// Local time at which the proximity window starts.
        /// </summary>
        public DateTime ProximityStart
        {
            get { return proximityStart; }
            set { proximityStart = value; OnPropertyChanged("ProximityStart"); }
        }

        public int ProximityDuration
        {
            get { return proximityDuration; }
            set { proximityDuration = value; OnPropertyChanged("ProximityDuration"); }
        }

        public int ProximityDistance
        {
            get { return proximityDistance; }
            set { proximityDistance = value; OnPropertyChanged("ProximityDistance"); }
        }

        public int Progress
        {
            get { return progress; }
            private set { progress = value; OnPropertyChanged("Progress"); }
        }

        public bool IsIdle
        {
            get { return isIdle; }
            private set { isIdle = value; OnPropertyChanged("IsIdle"); }
        }

        public string Status
        {
            get { return status; }
            private set { status = value; OnPropertyChanged("Status"); }
        }

        public string UpdateMessage
        {
            get { return updateMessage; }
            private set { updateMessage = value; OnPropertyChanged("UpdateMessage"); }
        }

        public ObservableCollection<IEvent> Events { get; } = new ObservableCollection<IEvent>();

        public void LoadWaypoints(string filename)
        {
            try
            {
                Waypoints = WaypointFile.Read(filename, Settings.AnalyzeSettings);
                WaypointFilename = filename;
            }
            catch (Exception ex)
            {
                Status = "Could not read waypoint file " + filename + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Runs the chosen analysis over the track files in the background; Finished fills the
        /// events.
        /// </summary>
        public void Start()
        {
            BSASettings settings = Settings;
            ITrackProcessorFactory factory;
            switch (analysis)
            {
                case AnalysisKind.AbsVertical:
                    factory = new AbsVerticalTrackProcessorFactory(settings.AbsVerticalLimits);
                    break;
                case AnalysisKind.Waypoint:
                    factory = new PointTrackProcessorFactory(new List<Waypoint>(selectedWaypoints), settings.PointLimits);
                    break;
                case AnalysisKind.Proximity:
                    Track refTrack;
                    try
                    {
                        refTrack = new IgcTrack(referenceTrackFile, settings.AnalyzeSettings, true);
                    }
                    catch (Exception ex)
                    {
                        Status = "Could not load reference track " + referenceTrackFile + ": " + ex.Message;
                        return;
                    }
                    factory = new ProximityTrackProcessorFactory(refTrack, proximityStart, proximityDuration, proximityDistance);
                    break;
                default:
                    factory = new NearmissTrackProcessorFactory(settings.NearmissLimits);
                    break;
            }

            Events.Clear();
            Status = "";
            Progress = 0;
            IsIdle = false;
            SafetyProcessor processor = new SafetyProcessor(TrackFiles.ToArray(), settings, factory);
            processor.ProgressChanged += (sender, e) => Progress = e.ProgressPercentage;
            processor.Finished += Processor_Finished;
            processor.Start();
        }

        private void Processor_Finished(object sender, SafetyProcessor.NearmissProcessorFinishedEventArgs e)
        {
            IsIdle = true;
            if (e.Error != null)
            {
                // A failed load arrives wrapped in an AggregateException.
                LoadTrackException loadError = e.Error as LoadTrackException
                    ?? (e.Error as AggregateException)?.Flatten().InnerExceptions.OfType<LoadTrackException>().FirstOrDefault();
                if (loadError != null)
                {
                    Status = "Could not load track file " + loadError.Filename + ": " + loadError.InnerException?.Message;
                }
                else
                {
                    Status = "Analysis failed: " + e.Error.Message;
                }
                return;
            }

            foreach (IEvent ev in e.Result)
            {
                Events.Add(ev);
            }
            Status = string.Format("{0} events; tracks: {1}, combinations: {2}, points: {3} processed",
                e.Result.Count, e.TracksProcessed, e.CombinationsProcessed, e.PointsProcessed);
        }

        private void VersionManager_UpdateCheckCompleted(object sender, VersionManager.UpdateCheckCompletedEventArgs e)
        {
            if (e.NewVersionAvailable)
            {
                UpdateMessage = "A newer version " + e.NewVersion + " is available at " + VersionManager.UpgradeUrl;
            }
        }
    }
}
