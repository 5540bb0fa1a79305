/*
 * Reuses the one-pilot report but takes the waypoint location from the event's Waypoint
 * coordinates instead of the track point at StartPid. The base MapCenter then centres the map on
 * that waypoint by default.
 */
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.BSA.Helper;
using System.Windows;
using Visiblox.Charts;

namespace Zenvator.BalloonLogger.BSA.ViewModel
{
    /// <summary>
    /// view model for one pilot events. 
    /// </summary>
    internal class PointEventViewModel : OnePilotEventViewModel
    {
        public PointEventViewModel(BusinessLogic.PointEvent pointEvent)
            : base(pointEvent)
        {
        }

		public override Helper.GeoPoint WaypointLocation
		{
			get
			{
				if (!waypointLocation.HasValue)
				{
				    // Computed once and cached in the base field, which the inherited MapCenter
				    // also reads.
				    waypointLocation = new Helper.GeoPoint(pointEvent.Waypoint.Latitude, pointEvent.Waypoint.Longitude);
				}

				return waypointLocation.Value;
			}
		}
    }
}
