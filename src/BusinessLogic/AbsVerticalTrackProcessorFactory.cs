using System;
using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    /// <summary>
    /// Builds per-track processors that check the vertical speed alone against one limit set.
    /// </summary>
    class AbsVerticalTrackProcessorFactory : ITrackProcessorFactory
    {
        LimitDefinition limits;

        public AbsVerticalTrackProcessorFactory(LimitDefinition limits)
        {
            this.limits = limits;
        }

        public bool IsCombinationProcessor
        {
            get { return false; }
        }

        public ITrackProcessor Create(Track track, BSASettings settings)
        {
            return new AbsVerticalTrackProcessor(track, settings, limits);
        }

        public ITrackProcessor CreateCombinational(Track track1, Track track2, BSASettings settings)
        {
            // Not supported: this processor works on a single track.
            throw new NotImplementedException();
        }
    }
}
