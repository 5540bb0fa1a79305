/*
 * Proximity events reuse the TwoPilotEventViewModel behaviour, with the constructor passing the
 * event on to it; only the report title is replaced.
 */
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.BSA.Helper;
using System.Windows;
using Visiblox.Charts;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    /// <summary>
    /// view model for Proximity events. 
    /// </summary>
    class ProximityEventViewModel : TwoPilotEventViewModel
    {
        public ProximityEventViewModel(BusinessLogic.ProximityEvent proximityEvent)
            : base(proximityEvent)
        {
        }

        /// <summary>
        /// Overrides the base title.
        /// </summary>
        public override string Title
        {
            get
            {
                return "Proximity Event Report";
            }
        }

    }
}
