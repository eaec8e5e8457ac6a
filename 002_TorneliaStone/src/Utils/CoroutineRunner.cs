using System.Collections;
using UnityEngine;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Runs coroutines for code that has no component of its own, on one hidden object that lives
	/// across scene loads; the object is made on the first call.
	/// </summary>
	public static class CoroutineRunner
	{
		private static CoroutineRunnerBehaviour _host;

		public static void Run(IEnumerator coroutine)
		{
			if (coroutine == null)
				return;
			Host.StartCoroutine(coroutine);
		}

		private static CoroutineRunnerBehaviour Host
		{
			get
			{
				if (_host == null)
				{
					var go = new GameObject("StoneCoroutineRunner");
					Object.DontDestroyOnLoad(go);
					_host = go.AddComponent<CoroutineRunnerBehaviour>();
				}
				return _host;
			}
		}
	}

	/// <summary>
	/// The component whose frame loop drives <see cref="CoroutineRunner"/>'s coroutines.
	/// </summary>
	public class CoroutineRunnerBehaviour : MonoBehaviour
	{
	}

	/// <summary>
	/// The injectable form of <see cref="CoroutineRunner"/>.
	/// </summary>
	public class CoroutineRunnerDefault : ICoroutineRunner
	{
		public void Run(IEnumerator coroutine)
		{
			CoroutineRunner.Run(coroutine);
		}
	}
}
