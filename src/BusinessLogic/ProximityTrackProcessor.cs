/*
 * Finds spans where a track stays within a fixed proximity of a reference track during a time
 * window. Run walks both tracks' points as a merge on their timestamps, advancing whichever lags,
 * and relies on both key sequences being in ascending time. Matched timestamps inside the window
 * go to ProcessPoints; consecutive in-range matches extend one ProximityEvent, and any miss closes
 * it so the next hit starts a new one. Events failing ValidateLimitDuration are dropped at the
 * end. CountPoints reports how many matched pairs were examined and is reset on each Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	class ProximityTrackProcessor : ITrackProcessor
	{
		private Track track;
		private int countPoints;
		private BSASettings settings;
		private Track refTrack;
		private DateTime startTime;
		private int duration;
		int proximity3d;

		public ProximityTrackProcessor(Track track, Track refTrack, DateTime startTime, int duration, int proximity3d, BSASettings settings)
		{
			this.track = track;
			this.refTrack = refTrack;
			this.startTime = startTime;
			this.duration = duration;
			this.proximity3d = proximity3d;
			this.settings = settings;
		}

		/// <summary>
		/// Runs analysis for proximity events against the reference track
		/// </summary>
		/// <returns>List containing proximity events</returns>
		public List<IEvent> Run()
		{
			int count1 = 0, count2 = 0;
			int[] keys1 = refTrack.Points.Keys.ToArray<int>();
			int[] keys2 = track.Points.Keys.ToArray<int>();

			List<IEvent> evList = new List<IEvent>();
			ProximityEvent ev = null;
			countPoints = 0;

			// Only identical timestamps are compared: reference at 10:00:01 and track at 10:00:02
			// advances only the reference cursor.
			while (count1 < keys1.Length && count2 < keys2.Length)
			{
				PositionVario p1 = refTrack.Points[keys1[count1]] as PositionVario;
				PositionVario p2 = track.Points[keys2[count2]] as PositionVario;

				// Compare Times
				DateTime t1 = p1.LocalTime;
				DateTime t2 = p2.LocalTime;

				if (t1 == t2)
				{
					// The window is inclusive at both ends, from startTime to startTime plus
					// duration seconds.
					if (t1 >= startTime && t1 <= startTime.AddSeconds(duration))
					{
						double distance3d = 0;
						double distance2d = 0;
						double vertSpeed = 0;


						if (ProcessPoints(p1, p2, ref distance3d, ref distance2d, ref vertSpeed))
						{
							// The first in-range pair after a gap opens a new event; later
							// consecutive pairs only extend it.
							if (ev == null)
							{
								ev = new ProximityEvent(refTrack, track, keys1[count1], keys2[count2], t1, distance3d, distance2d, vertSpeed, settings.QNH);
								evList.Add(ev);
							}
							else
								ev.Update(keys1[count1], keys2[count2], t1, distance3d, distance2d, vertSpeed);
						}
						else
							ev = null;
					}
					else
						ev = null;
					// Both cursors advance after any timestamp match, whether or not the pair was
					// in range.
					count1++;
					count2++;
				}
				else if (t1 < t2)
					count1++;
				else if (t2 < t1)
					count2++;
			}

			// Remove short events
			for (int i = evList.Count - 1; i >= 0; i--)
			{
				// Walking backwards keeps the indices of events not yet visited stable when one is
				// removed.
				if (!evList[i].ValidateLimitDuration())
					evList.RemoveAt(i);
			}

			return evList;
		}

		/// <summary>
		/// Compare both points
		/// </summary>
		private bool ProcessPoints(PositionVario p1, PositionVario p2, ref double distance3d, ref double distance2d, ref double vertSpeed)
		{
			// Counted before any check, so CountPoints includes pairs rejected as invalid or too
			// far apart.
			countPoints++;
			if (!p1.Valid || !p2.Valid)
				return false;
			// The first three characters of Coord1 must be equal; otherwise the pair is treated as
			// not comparable and no proximity is reported.
			if (p1.Coord1.Substring(0, 3) != p2.Coord1.Substring(0, 3))
				return false;

			double H1 = p1.GetAltitudeMeter(
				settings.AltitudeMode,
				settings.QNH,
				refTrack.InstrumentError,
				refTrack.LoggerType);
			double H2 = p2.GetAltitudeMeter(
				settings.AltitudeMode,
				settings.QNH,
				track.InstrumentError,
				track.LoggerType);
			// Cheap rejections come first: altitude gap, then per-axis offsets, then 2D, then 3D
			// distance, each against the same proximity3d threshold.
			double dh = Math.Abs(H1 - H2);
			if (dh > proximity3d)
				return false;

			// Offsets come from Coord1 after its fourth character and from Coord2; they keep their
			// sign, so a large negative offset passes the axis test and is caught by the 2D check.
			double dx = int.Parse(p1.Coord1.Substring(4)) - int.Parse(p2.Coord1.Substring(4));
			double dy = int.Parse(p1.Coord2) - int.Parse(p2.Coord2);

			if ((dy > proximity3d) || (dx > proximity3d))
				return false;

			distance2d = Math.Sqrt(dx * dx + dy * dy);
			if (distance2d > proximity3d)
				return false;

			// Example: distance2d 30 and dh 40 give distance3d 50, which passes only if
			// proximity3d is at least 50.
			distance3d = Math.Sqrt(distance2d * distance2d + dh * dh);
			if (distance3d > proximity3d)
				return false;

			// Lower pilot's vario minus the higher pilot's, so a positive value means closing
			// vertically: lower climbing at +2 m/s and higher sinking at -1 m/s gives 3.
			if (H1 > H2)
				vertSpeed = p2.VarioMeterSecond - p1.VarioMeterSecond;
			else
				vertSpeed = p1.VarioMeterSecond - p2.VarioMeterSecond;

			return true;
		}

		#region Properties

		public int CountPoints { get { return countPoints; } }

		#endregion
	}
}
