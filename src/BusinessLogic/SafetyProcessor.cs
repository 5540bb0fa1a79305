/*
 * Loads track files and analyses them on a BackgroundWorker, then raises Finished with the
 * collected events. Start launches the worker; bw_DoWork loads every file as a parallel task,
 * waits for all of them, then runs one processor per track or per unordered pair of tracks
 * depending on the factory, and concatenates their events. Progress runs from 0 to 20 during
 * loading and from 20 to 100 during analysis, reported from task continuations. The load, analysis
 * and point counters are shared between tasks under a lock on this instance and end up in the
 * Finished arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Zenvator.BalloonLogger.LoggerFileLib;
using System.Threading.Tasks;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
	/// <summary>
	/// Starts analyzis of the given track files in an async call.
	/// </summary>
	class SafetyProcessor
	{
		public delegate void NearmissProcessorFinishedEventHandler(object sender, NearmissProcessorFinishedEventArgs e);
		/// <summary>
		/// Carries the worker's outcome plus the counters; Result is null whenever an error
		/// occurred.
		/// </summary>
		public class NearmissProcessorFinishedEventArgs : EventArgs
		{
			public List<IEvent> result;
			public bool cancelled;
			public Exception error;
			public long pointsProcessed;
			public int tracksProcessed;
			public int combinationsProcessed;

			public List<IEvent> Result { get { return result; } }
			public bool Cancelled { get { return cancelled; } }
			public Exception Error { get { return error; } }
			public NearmissProcessorFinishedEventArgs(List<IEvent> result, bool cancelled, Exception error,int tracksProcessed, int combinationsProcessed, long pointsProcessed)
			{
				this.result = result;
				this.cancelled = cancelled;
				this.error = error;
				this.pointsProcessed = pointsProcessed;
				this.tracksProcessed = tracksProcessed;
				this.combinationsProcessed = combinationsProcessed;
			}
			public long PointsProcessed
			{
				get { return pointsProcessed; }
			}

			public int TracksProcessed
			{
				get { return tracksProcessed; }
			}

			public int CombinationsProcessed
			{
				get { return combinationsProcessed; }
			}
		}

		public event NearmissProcessorFinishedEventHandler Finished;
		public event ProgressChangedEventHandler ProgressChanged;

		private Track[] tracks;
		private string[] filenames;
		private BSASettings settings;
		/// <summary>
		/// Done and total counts for each phase; the done counters are incremented from task
		/// continuations under lock(this).
		/// </summary>
		int tasksProcessingDone, tasksProcessingCount;
		int taskLoadDone, taskLoadCount;
		private long pointsProcessed;
		private ITrackProcessorFactory trackProcessorFactory;

		public SafetyProcessor(string[] filenames, BSASettings settings, ITrackProcessorFactory trackProcessorFactory)
		{
			tracks = null;
			this.filenames = filenames;
			this.settings = settings;
			this.trackProcessorFactory = trackProcessorFactory;
		}

		public void Start()
		{
			// BackgroundWorker raises ProgressChanged and RunWorkerCompleted through the
			// synchronization context captured by RunWorkerAsync, e.g. the UI thread when Start is
			// called from it.
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += new DoWorkEventHandler(bw_DoWork);
			bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
			bw.WorkerReportsProgress = true;
			bw.RunWorkerAsync();
		}

		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (Finished != null)
			{
				List<IEvent> result = null;
				// Reading e.Result after the worker failed would rethrow the error, so it is read
				// only when Error is null.
				if (e.Error == null)
					result = e.Result as List<IEvent>;
				// The load count goes in as tracksProcessed and the analysis count as
				// combinationsProcessed.
				NearmissProcessorFinishedEventArgs args = new NearmissProcessorFinishedEventArgs(result, e.Cancelled, e.Error, taskLoadDone, tasksProcessingDone, pointsProcessed);
				this.Finished(this, args);
			}
		}

		private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (ProgressChanged != null)
				this.ProgressChanged(this, e);
		}

		/// <summary>
		/// Starts analyzis in an async way. Progress and Finished events will be raised.
		/// </summary>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			tasksProcessingDone = 0;
			pointsProcessed = 0;

			BackgroundWorker bw = sender as BackgroundWorker;
			tracks = new Track[filenames.Length];

			// STEP 1: LoadTracks
			Task<Track>[] tasksLoad = new Task<Track>[filenames.Length];
			Task[] taskDummiesLoad = new Task[filenames.Length];

			taskLoadCount = filenames.Length;
			taskLoadDone = 0;

			int i = 0;
			foreach (string filename in filenames)
			{
				// The foreach variable is scoped per iteration, so each task loads its own file.
				Task<Track> loadTask = Task.Factory.StartNew<Track>(() =>
					{
						try
						{
							return new Zenvator.BalloonLogger.LoggerFileLib.IGC.IgcTrack(filename, settings.AnalyzeSettings, true);
						}
						catch (Exception taskEx)
						{
							// CAUTION: This throw is IMPORTANT, since otherwise an aggregate exception is received and
							// identification of the bad track file is nearly impossible
							throw new LoadTrackException("Error loading track", filename, taskEx);
						}
					});

				// Dummy task for updating process
				taskDummiesLoad[i] = loadTask.ContinueWith((mytask) => { LoadTaskFinished(bw); });
				// The continuation runs whether the load succeeded or failed, so waiting on the
				// continuations never throws for a bad file.
				tasksLoad[i++] = loadTask;
			}

			// Wait for all load tasks
			Task.WaitAll(taskDummiesLoad);

			// get tracks from tasks
			i = 0;
			// A failed load rethrows here as an AggregateException containing the
			// LoadTrackException; it escapes bw_DoWork and reaches Finished as Error with a null
			// result.
			foreach (Task<Track> tl in tasksLoad)
			{
				tracks[i++] = tl.Result;
			}

			// STEP 2: Compare tracks
			if (trackProcessorFactory.IsCombinationProcessor)
				tasksProcessingCount = ((tracks.Length - 1) * tracks.Length) / 2;
			else
				tasksProcessingCount = tracks.Length;
			tasksProcessingDone = 0;

			// Array sizes must equal the number of tasks the loop creates: n(n-1)/2 pairs in
			// combination mode, e.g. 4 tracks give 6, otherwise n. With zero or one track in pair
			// mode the arrays are empty and no analysis runs.
			Task<List<IEvent>>[] tasksProcess = new Task<List<IEvent>>[tasksProcessingCount];
			Task[] taskDummiesProcess = new Task[tasksProcessingCount];

			int count = 0;
			for (i = 0; i < tracks.Length; i++)
			{
				if (trackProcessorFactory.IsCombinationProcessor)
				{
					// j starts at i + 1 so each unordered pair is analysed once and no track is
					// paired with itself.
					for (int j = i + 1; j < tracks.Length; j++)
					{
						ITrackProcessor tp = trackProcessorFactory.CreateCombinational(tracks[i], tracks[j], settings);

						Task<List<IEvent>> analyzeTask = Task.Factory.StartNew(() =>
						{
							return tp.Run();
						});

						// If the analysis failed, mytask.Result rethrows and faults this
						// continuation, so its progress is not counted and WaitAll below throws an
						// AggregateException.
						taskDummiesProcess[count] = analyzeTask.ContinueWith((mytask) =>
						{
							ProcessTaskFinished(bw, mytask.Result.Count, tp.CountPoints);
						});

						tasksProcess[count++] = analyzeTask;
					}
				}
				else
				{
					ITrackProcessor tp = trackProcessorFactory.Create(tracks[i], settings);

					Task<List<IEvent>> analyzeTask = Task.Factory.StartNew(() =>
					{
						return tp.Run();
					});

					taskDummiesProcess[count] = analyzeTask.ContinueWith((mytask) =>
					{
						ProcessTaskFinished(bw, mytask.Result.Count, tp.CountPoints);
					});

					tasksProcess[count++] = analyzeTask;


				}
			}

			Task.WaitAll(taskDummiesProcess);

			List<IEvent> resultEvents = new List<IEvent>();
			// Events are concatenated in task creation order, i.e. by track index or pair order,
			// not by time.
			foreach (Task<List<IEvent>> task in tasksProcess)
			{
				resultEvents.AddRange(task.Result);
			}
			e.Result = resultEvents;
		}

		/// <summary>
		/// Progress after k of n analyses is 20 + 80k/n in integer arithmetic: 3 of 6 gives 60.
		/// </summary>
		private void ProcessTaskFinished(BackgroundWorker bw, int missCount, int pointsProcessed)
		{
			lock (this)
			{
				tasksProcessingDone++;
				this.pointsProcessed += pointsProcessed;
			}
			bw.ReportProgress(20 + (80 * tasksProcessingDone / tasksProcessingCount));
		}

		/// <summary>
		/// Loading maps to 0 to 20 percent: 2 of 5 files gives 20 * 2 / 5 = 8.
		/// </summary>
		private void LoadTaskFinished(BackgroundWorker bw)
		{
			lock (this)
			{
				taskLoadDone++;
			}
			bw.ReportProgress((20 * taskLoadDone) / taskLoadCount);
		}
	}
}
