/*
 * Builds processors that compare two tracks against a shared limit definition; it reports itself
 * as a combination factory, so only CreateCombinational yields a processor and Create throws
 * NotImplementedException.
 */
using System;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    class NearmissTrackProcessorFactory : ITrackProcessorFactory
    {
        LimitDefinition limits;

        public NearmissTrackProcessorFactory(LimitDefinition limits)
        {
            this.limits = limits;
        }

        public bool IsCombinationProcessor
        {
            get { return true; }
        }

        public ITrackProcessor Create(Track track, BSASettings settings)
        {
            throw new NotImplementedException();
        }

        public ITrackProcessor CreateCombinational(Track track1, Track track2, BSASettings settings)
        {
            // Every processor gets the same LimitDefinition instance, so its cached maxima are
            // shared across all track pairs.
            return new NearmissTrackProcessor(track1, track2, settings, limits);
        }
    }
}
