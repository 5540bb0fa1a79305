/*
 * Finds waypoint infringements in one track. For each waypoint in turn it scans every track point,
 * turns each run of consecutive points that break at least one limit into one PointEvent, and at
 * the end drops events whose duration is too short for all of their limits. ProcessPoints does the
 * per-point work: it passes distances and speed back through ref parameters and filters cheaply
 * with LimitDefinition's cached maxima before checking each limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    class PointTrackProcessor : ITrackProcessor
    {
        Track track;
        List<Waypoint> waypoints;
        /// <summary>
        /// Counts ProcessPoints calls across all waypoints, so 3 waypoints and 100 points give 300.
        /// </summary>
        int countPoints;
        BSASettings settings;
        LimitDefinition limits;

        public PointTrackProcessor(Track track, List<Waypoint> waypoints, BSASettings settings, LimitDefinition limits)
        {
            this.track = track;
            this.waypoints = waypoints;
            this.settings = settings;
            this.limits = limits;
        }
        /// <summary>
        /// returns list of waypoint events
        /// </summary>
        /// <returns></returns>
        public List<IEvent> Run()
        {
            int i = 0;
            // Points are visited in the order Keys returns them, and each key is what the event
            // stores as the point id.
            int[] keys = track.Points.Keys.ToArray();
            List<IEvent> events = new List<IEvent>();

            PointEvent ev = null;//current event going on, null if no event is happening
            countPoints = 0;

            foreach (Waypoint wpt in waypoints)//for each of chosen waypoints 
            {
                ev = null;//an event never continues from one waypoint to the next
                for (i = 0; i < keys.Length; i++)//for each point in track 
                {
                    PositionVario point = track.Points[keys[i]] as PositionVario;
                    DateTime t = point.LocalTime;
                    double distance3d = 0, distance2d = 0, vertSpeed = 0;
                    LimitViolationCollection lc = ProcessPoints(point, wpt, ref distance3d, ref distance2d, ref vertSpeed);
                    // A null result (invalid or filtered point) and an empty collection both close
                    // the current event.
                    if (lc != null && lc.Count > 0)
                    {
                        if (ev == null)//start of event
                        {
                            ev = new PointEvent(track, wpt, keys[i], t, distance3d, distance2d, vertSpeed, settings.QNH, lc);//create new event an dadd to list
                            events.Add(ev);
                        }
                        else//event in progress, update
                        {
                            ev.Update(keys[i], t, distance3d, distance2d, vertSpeed, lc);
                        }
                    }
                    else
                    {
                        ev = null;//end of event
                    }
                }
            }

            //remove event if duration is too short
            for (int iEv = events.Count - 1; iEv >= 0; iEv--)
            {
                // Walking backwards lets RemoveAt drop an event without shifting the indexes still
                // to be visited; ValidateLimitDuration also strips too-short limits from the
                // events that stay.
                if (!events[iEv].ValidateLimitDuration())
                {
                    events.RemoveAt(iEv);
                }
            }
            return events;
        }

        private LimitViolationCollection ProcessPoints(PositionVario point, Waypoint wpt, ref double distance3d, ref double distance2d, ref double vertSpeed)
        {
            countPoints++;

            if (!point.Valid) return null;

            vertSpeed = point.VarioMeterSecond;

            // Points whose Coord1 starts with three characters different from the waypoint's are
            // never compared to it.
            if (point.Coord1.Substring(0, 3) != wpt.Coord1.Substring(0, 3)) return null;

            //1. filter same altitude
            double palt = point.GetAltitudeMeter(settings.AltitudeMode, settings.QNH, track.InstrumentError, track.LoggerType);
            double walt = wpt.AltitudeMeter;
            double deltaAltitude = Math.Abs(palt - walt);

            // The altitude difference is absolute, so points above and below the waypoint are
            // treated alike.
            if (!limits.CheckMaxDistanceAlt(deltaAltitude)) return null;

            //2. filter same 2D distance

            double deltaEasting = int.Parse(point.Coord1.Substring(4)) - int.Parse(wpt.Coord1.Substring(4));
            // Both coordinates are parsed as integers, Coord1 from its fifth character on;
            // int.Parse throws FormatException on any other text, which aborts Run.
            double deltaNorthing = int.Parse(point.Coord2) - int.Parse(wpt.Coord2);

            if (!limits.CheckMaxDistance2d(deltaNorthing)) return null;
            if (!limits.CheckMaxDistance2d(deltaEasting)) return null;

            // Example: deltas of 300 and 400 give 500 m, which is checked again because each axis
            // can pass on its own while the combination fails.
            distance2d = Math.Sqrt(deltaEasting * deltaEasting + deltaNorthing * deltaNorthing);
            if (!limits.CheckMaxDistance2d(distance2d)) return null;

            // The 3D distance is only recorded in the event; the limits below receive the 2D
            // distance and the altitude difference.
            distance3d = Math.Sqrt(distance2d * distance2d + deltaAltitude * deltaAltitude);

            LimitViolationCollection lc = new LimitViolationCollection();
            foreach (Limit l in limits)
            {
                if (l.Check(distance2d, deltaAltitude, vertSpeed))
                {
                    lc.Add(l, new LimitViolation(l, point.VarioMeterSecond, 0));
                }
            }
            return lc;
        }

        public int CountPoints { get { return countPoints; } }
    }
}
