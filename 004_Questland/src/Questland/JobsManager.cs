using System;
using System.Collections.Generic;

namespace Questland
{
	/// <summary>
	/// Runs the delayed jobs, ticked once a frame by GameMaster. A job added during a tick starts
	/// counting on the next frame. AddJob returns the job's id (never 0), which RemoveDelayedJob
	/// takes to cancel it.
	/// </summary>
	public class JobsManager
	{
		private readonly List<Job> _jobs = new List<Job>();
		private readonly List<Job> _added = new List<Job>();
		private uint _lastId;

		public int Count
		{
			get { return _jobs.Count + _added.Count; }
		}

		public uint AddJob(Job job)
		{
			if (job == null)
			{
				return 0;
			}
			_lastId++;
			if (_lastId == 0)
			{
				_lastId = 1;
			}
			job.Id = _lastId;
			_added.Add(job);
			return job.Id;
		}

		/// <summary>Cancels the job with the id, if it has not run yet, and sets the id to 0.</summary>
		public void RemoveDelayedJob(ref uint jobId)
		{
			RemoveDelayedJob(jobId);
			jobId = 0;
		}

		public bool RemoveDelayedJob(uint jobId)
		{
			if (jobId == 0)
			{
				return false;
			}
			return _jobs.RemoveAll(j => j.Id == jobId) + _added.RemoveAll(j => j.Id == jobId) > 0;
		}

		/// <summary>Cancels every job made by the creator.</summary>
		public void RemoveDelayedJobByCreator(object creator)
		{
			if (creator == null)
			{
				return;
			}
			_jobs.RemoveAll(j => ReferenceEquals(j.Creator, creator));
			_added.RemoveAll(j => ReferenceEquals(j.Creator, creator));
		}

		/// <summary>Ticks with the engine's frame time: unscaled for Update jobs, scaled for the others.</summary>
		public void TickEveryFrame()
		{
			Tick(UnityEngine.Time.unscaledDeltaTime, UnityEngine.Time.deltaTime);
		}

		/// <summary>
		/// Moves every job on by one frame and the given seconds, then runs the due ones in the order
		/// they were added. An exception of one job is logged and the others still run.
		/// </summary>
		public void Tick(double realDeltaTime, double scaledDeltaTime)
		{
			_jobs.AddRange(_added);
			_added.Clear();
			if (_jobs.Count == 0)
			{
				return;
			}

			List<Job> due = null;
			for (var i = 0; i < _jobs.Count; i++)
			{
				if (_jobs[i].Tick(realDeltaTime, scaledDeltaTime))
				{
					(due ?? (due = new List<Job>())).Add(_jobs[i]);
				}
			}
			if (due == null)
			{
				return;
			}
			for (var i = 0; i < due.Count; i++)
			{
				var job = due[i];
				// A job removed by an earlier job of this frame does not run.
				if (!_jobs.Remove(job))
				{
					continue;
				}
				try
				{
					if (job.Action != null)
					{
						job.Action();
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
			}
		}
	}
}
