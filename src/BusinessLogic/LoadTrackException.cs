/*
 * Wraps a failure while loading a track and keeps the file name so the failing file can be
 * identified.
 */
using System;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	class LoadTrackException : Exception
	{
		private string filename;

		public LoadTrackException(string message, string filename, Exception innerException) : base(message, innerException)
		{
			this.filename = filename;
		}

		public string Filename
		{
			get { return filename; }
		}
	}

}
