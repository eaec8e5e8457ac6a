using System;

namespace Questland
{
	/// <summary>
	/// An action run once after a delay in seconds or in frames, by the JobsManager. Seconds run
	/// in real time (Update) or in the engine's scaled game time (TimeScaledUpdate).
	/// </summary>
	public class Job
	{
		public enum ExecuteType
		{
			Update,
			TimeScaledUpdate
		}

		private double _secondsLeft;
		private int _framesLeft;
		private readonly bool _countsFrames;

		private Job(Action action, object creator, ExecuteType type, double seconds, int frames, bool countsFrames)
		{
			Action = action;
			Creator = creator;
			Type = type;
			_secondsLeft = seconds;
			_framesLeft = frames;
			_countsFrames = countsFrames;
		}

		public uint Id { get; internal set; }
		public Action Action { get; private set; }
		public object Creator { get; private set; }
		public ExecuteType Type { get; set; }

		public static Job CreateDelayedSec(double seconds, Action action, object creator = null, ExecuteType type = ExecuteType.Update)
		{
			return new Job(action, creator, type, seconds, 0, false);
		}

		public static Job CreateDelayedFrames(int frames, Action action, object creator = null, ExecuteType type = ExecuteType.Update)
		{
			return new Job(action, creator, type, 0, frames, true);
		}

		/// <summary>Moves the job one frame on; true when it is due.</summary>
		internal bool Tick(double realDeltaTime, double scaledDeltaTime)
		{
			if (_countsFrames)
			{
				_framesLeft--;
				return _framesLeft <= 0;
			}
			_secondsLeft -= Type == ExecuteType.TimeScaledUpdate ? scaledDeltaTime : realDeltaTime;
			return _secondsLeft <= 0;
		}
	}
}
