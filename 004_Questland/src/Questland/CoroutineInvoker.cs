using System;
using System.Collections;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Runs an action on the next frame, from a coroutine of a host object made on first use and
	/// kept across scenes.
	/// </summary>
	public class CoroutineInvoker : MonoBehaviour
	{
		private static CoroutineInvoker _instance;

		private static CoroutineInvoker Instance
		{
			get
			{
				if (_instance == null)
				{
					var host = new GameObject("CoroutineInvoker");
					DontDestroyOnLoad(host);
					_instance = host.AddComponent<CoroutineInvoker>();
				}
				return _instance;
			}
		}

		public static void RunNextFrame(Action action)
		{
			if (action == null)
				return;
			Instance.StartCoroutine(RunAfterFrame(action));
		}

		private static IEnumerator RunAfterFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
