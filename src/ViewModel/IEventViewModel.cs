/*
 * Exposes switchable display options for an event view: map overlay, altitude, variometer and view
 * angle.
 */
namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    internal interface IEventViewModel
    {
        bool ShowCustomMapOverlay { get; set; }

        bool ShowAltitude { get; set; }

        bool ShowVariometer { get; set; }

        bool ShowViewAngle { get; set; }
    }
}
