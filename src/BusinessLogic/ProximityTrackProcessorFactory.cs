/*
 * Creates one ProximityTrackProcessor per track, each compared against the reference track, time
 * window and proximity threshold held here. IsCombinationProcessor is false, so callers use
 * Create; CreateCombinational always throws NotSupportedException.
 */
using System;

using Zenvator.BalloonLogger.LoggerFileLib;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	class ProximityTrackProcessorFactory : ITrackProcessorFactory
	{
		private Track refTrack;
		private DateTime startTime;
		private int duration;
		int proximity3d;

		public ProximityTrackProcessorFactory(Track refTrack, DateTime startTime, int duration, int proximity3d)
		{
			this.refTrack = refTrack;
			this.startTime = startTime;
			this.duration = duration;
			this.proximity3d = proximity3d;
		}

		public bool IsCombinationProcessor { get { return false; } }

		public ITrackProcessor Create(Track track, BSASettings settings)
		{
			return new ProximityTrackProcessor(track, refTrack, startTime, duration, proximity3d, settings);
		}

		public ITrackProcessor CreateCombinational(Track track1, Track track2, BSASettings settings)
		{
			throw new NotSupportedException();
		}
	}

}
