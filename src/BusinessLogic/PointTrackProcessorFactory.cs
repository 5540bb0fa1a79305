/*
 * Builds one single-track waypoint processor per track, all sharing the same waypoint list and
 * limit definition; as a non-combination factory it supports Create only, and CreateCombinational
 * throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    class PointTrackProcessorFactory : ITrackProcessorFactory
    {
        List<Waypoint> waypoints;
        LimitDefinition limits;

        public PointTrackProcessorFactory(List<Waypoint> waypoints, LimitDefinition limits)
        {
            this.waypoints = waypoints;
            this.limits = limits;
        }

        public bool IsCombinationProcessor
        {
            get { return false; }
        }

        public ITrackProcessor Create(Track track, BSASettings settings)
        {
            // Settings are supplied on each call, while waypoints and limits are fixed when the
            // factory is constructed.
            return new PointTrackProcessor(track, waypoints, settings, limits);
        }

        public ITrackProcessor CreateCombinational(Track track1, Track track2, BSASettings settings)
        {
            throw new NotImplementedException();
        }
    }
}
