/*
 * Tracks one resource load as Pending, Running, then Finished, Failed or Canceled. Start succeeds
 * only from Pending, Fail applies from any state, and Finish invokes OnResourceLoaded only from
 * Pending or Running, so a canceled or failed job drops its result.
 */
using System;

namespace Questland {
	public class ResourceJob<T>
	{
		public ResourceJobStatus Status { get; private set; }
		public Action<T> OnResourceLoaded;
		public ResourceJob()
		{
			Status = ResourceJobStatus.Pending;
		}

		public void Cancel()
		{
			if (Status != ResourceJobStatus.Finished && Status != ResourceJobStatus.Failed)
				Status = ResourceJobStatus.Canceled;
		}

		public ResourceJob<T> Fail()
		{
			Status = ResourceJobStatus.Failed;
			return this;
		}

		public ResourceJob<T> Finish(T resource)
		{
			if (Status != ResourceJobStatus.Running && Status != ResourceJobStatus.Pending)
				return this;
				
			Status = ResourceJobStatus.Finished;
			OnResourceLoaded?.Invoke(resource);
			return this;
		}

		public bool Start()
		{
			if (Status != ResourceJobStatus.Pending)
				return false;
				
			Status = ResourceJobStatus.Running;
			return true;
		}
	}
}
