/*
 * Builds track processors either for one track or for a pair of tracks, with a flag reporting
 * whether it works on pairs.
 */
using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    internal interface ITrackProcessorFactory
    {
        bool IsCombinationProcessor { get; }

        ITrackProcessor Create(Track track, BSASettings settings);

        ITrackProcessor CreateCombinational(Track track1, Track track2, BSASettings settings);
    }
}
