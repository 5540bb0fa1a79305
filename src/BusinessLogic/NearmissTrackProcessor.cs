/*
 * Finds near-miss encounters between two tracks by walking their points in time order and
 * comparing only samples with identical local times. Run drives a two-index merge and hands each
 * matched pair to ProcessPoints. ProcessPoints applies quick rejection checks from the
 * LimitDefinition, then computes distances and collects every limit the pair violates. Consecutive
 * violating pairs are merged into one NearmissEvent, and events that fail their duration check are
 * dropped at the end. CountPoints is meaningful only after Run, which resets it before
 * ProcessPoints increments it.
 */
using Zenvator.BalloonLogger.LoggerFileLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    internal class NearmissTrackProcessor : ITrackProcessor
    {
        private Track track1;
        private Track track2;
        private BSASettings settings;
        /// <summary>
        /// Thresholds used both for the quick pre-checks and as the set of limits each pair is
        /// tested against.
        /// </summary>
        private LimitDefinition limits;
        /// <summary>
        /// Number of time-matched point pairs seen in the last Run, including pairs rejected as
        /// invalid.
        /// </summary>
        private int countPoints;

        public NearmissTrackProcessor(Track track1, Track track2, BSASettings settings, LimitDefinition limits)
        {
            this.track1 = track1;
            this.track2 = track2;
            this.settings = settings;
            this.limits = limits;
        }

        public List<IEvent> Run()
        {
            int idxa = 0;
            int idxb = 0;
            // The merge below needs both key sequences in ascending time order; the keys are
            // turned into arrays so they can be indexed.
            int[] keys1 = track1.Points.Keys.ToArray();
            int[] keys2 = track2.Points.Keys.ToArray();

            var retVal = new List<IEvent>();
            // The event currently being extended; null means no run of violating pairs is open.
            NearmissEvent foundEvent = null;

            countPoints = 0;

            // Stops as soon as either track is exhausted, so the trailing points of the longer
            // track are never compared.
            while (idxa < keys1.Length && idxb < keys2.Length)
            {
                var p1 = track1.Points[keys1[idxa]] as PositionVario;
                var p2 = track2.Points[keys2[idxb]] as PositionVario;

                var time1 = p1.LocalTime;
                var time2 = p2.LocalTime;
                if (time1 == time2)
                {
                    double distance3d = 0;
                    double distance2d = 0;
                    double vertSpeed = 0;
                    // This local limits holds the violations found for the pair and shadows the
                    // limit definition field.
                    var limits = ProcessPoints(p1, p2, ref distance3d, ref distance2d, ref vertSpeed);
                    if (limits != null && limits.Count > 0)
                    {
                        // Opens a new event at the first violating pair after a gap; later
                        // consecutive violating pairs update the same event.
                        if (foundEvent == null)
                        {
                            foundEvent = new NearmissEvent(
                                track1,
                                track2,
                                keys1[idxa],
                                keys2[idxb],
                                time1,
                                distance3d,
                                distance2d,
                                vertSpeed,
                                settings.QNH,
                                limits);
                            retVal.Add(foundEvent);
                        }
                        else
                        {
                            foundEvent.Update(
                                keys1[idxa],
                                keys2[idxb],
                                time1,
                                distance3d,
                                distance2d,
                                vertSpeed,
                                limits);
                        }

                    }
                    else
                    {
                        // A matched pair without violations closes the current event, so the next
                        // violation starts a new one; timestamps skipped by the index steps below
                        // do not close it.
                        foundEvent = null;
                    }

                    ++idxa;
                    ++idxb;
                }
                else if (time1 < time2)
                {
                    ++idxa;
                }
                else if (time2 < time1)
                {
                    ++idxb;
                }
            }

            // Liste prüfen, alle Events, deren Abstandszeit noch stimmt, werden angenommen
            for (int i = retVal.Count - 1; i >= 0; i--)
            {
                if (!retVal[i].ValidateLimitDuration())
                {
                    retVal.RemoveAt(i);
                }
            }

            return retVal;
        }

        private LimitViolationCollection ProcessPoints(PositionVario p1, PositionVario p2, ref double distance3d, ref double distance2d, ref double vertSpeed)
        {
            // Counted before any rejection, so invalid pairs are included.
            ++countPoints;

            if (!p1.Valid || !p2.Valid)
            {
                return null;
            }

            // For this early check the magnitudes are summed, e.g. a climb of 2 and a sink of 1
            // give 3; the signed value is recomputed further down.
            vertSpeed = Math.Abs(p1.VarioMeterSecond) + Math.Abs(p2.VarioMeterSecond);
            if (!limits.CheckMinVertSpeed(vertSpeed))
            {
                return null;
            }

            // Pairs whose Coord1 strings differ in their first three characters are never
            // compared.
            if (p1.Coord1.Substring(0, 3) != p2.Coord1.Substring(0, 3))
            {
                return null;
            }
            
            double alt1 = p1.GetAltitudeMeter(settings.AltitudeMode, settings.QNH, track1.InstrumentError, track1.LoggerType);
            double alt2 = p2.GetAltitudeMeter(settings.AltitudeMode, settings.QNH, track2.InstrumentError, track2.LoggerType);
            var distanceAlt = Math.Abs(alt1 - alt2);
            if (!limits.CheckMaxDistanceAlt(distanceAlt))
            {
                return null;
            }

            // The deltas come from integer parsing of the strings, Coord1 from index 4 on, so
            // those parts must be numeric or int.Parse throws.
            double distCoord1 = int.Parse(p1.Coord1.Substring(4)) - int.Parse(p2.Coord1.Substring(4));
            double distCoord2 = int.Parse(p1.Coord2) - int.Parse(p2.Coord2);

            // Each axis delta is checked against the 2D limit before the hypotenuse, so pairs that
            // are far apart skip the square root.
            if (!limits.CheckMaxDistance2d(distCoord2))
            {
                return null;
            }

            if (!limits.CheckMaxDistance2d(distCoord1))
            {
                return null;
            }

            // E.g. deltas of 30 and 40 give a distance2d of 50; with a distanceAlt of 120,
            // distance3d is 130.
            distance2d = Math.Sqrt(distCoord1 * distCoord1 + distCoord2 * distCoord2);
            if (!limits.CheckMaxDistance2d(distance2d))
            {
                return null;
            }

            distance3d = Math.Sqrt(distance2d*distance2d + distanceAlt*distanceAlt);

            // Signed rate taken as the lower participant's vario minus the upper one's, e.g. upper
            // climbing 2 and lower sinking 1 give -1 - 2 = -3.
            if (alt1 > alt2)
            {
                vertSpeed = p2.VarioMeterSecond - p1.VarioMeterSecond;
            }
            else
            {
                vertSpeed = p1.VarioMeterSecond - p2.VarioMeterSecond;
            }

            var retVal = new LimitViolationCollection();

            // Every limit is tested, so the result may hold several violations; Run treats an
            // empty collection the same as null.
            foreach (Limit limit in limits)
            {
                if (limit.Check(distance2d, distanceAlt, vertSpeed))
                {
                    retVal.Add(limit, new LimitViolation(limit, p1.VarioMeterSecond, p2.VarioMeterSecond));
                }
            }
            return retVal;
        }

        public int CountPoints { get { return countPoints; } }
    }
}
