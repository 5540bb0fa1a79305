/*
 * Presents a near-miss event as a two-pilot report, adding a fixed title and the event's limit
 * violations as a sorted, bindable list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    /// <summary>
    /// view model for Nearmiss events: the two-pilot report with the violated limits.
    /// </summary>
    internal class NearmissEventViewModel : TwoPilotEventViewModel
    {
        private NearmissEvent nearmissEvent;
        private CollectionViewSource violationsView;

        public NearmissEventViewModel(NearmissEvent nearmissEvent)
            : base(nearmissEvent)
        {
            this.nearmissEvent = nearmissEvent;
        }

        public override string Title
        {
            get { return "Nearmiss Event Report"; }
        }

        /// <summary>
        /// Built once from the event's violations, sorted by limit name.
        /// </summary>
        public override ListCollectionView ViolationsView
        {
            get
            {
                // The view is built on first read and then reused, so violations added to the
                // event afterwards do not appear in the copied collection.
                if (violationsView == null)
                {
                    violationsView = new CollectionViewSource();
                    violationsView.Source = new ObservableCollection<LimitViolation>(nearmissEvent.Violations.Values);
                    // Sorts by the Name of each violation's Limit, a property path that WPF
                    // resolves at run time.
                    violationsView.SortDescriptions.Add(new SortDescription("Limit.Name", ListSortDirection.Ascending));
                }
                return (ListCollectionView)violationsView.View;
            }
        }
    }
}
