/*
 * Owns the intro hooks while the panel is enabled. Enabling assigns them and starts the intro; the
 * cover image is hidden when playback begins, and the loading screen is shown when it ends.
 */
using Tornelia.Stone.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Questland
{
	public class QLIntroPanelBehaviour : GenericPanel
	{
		[SerializeField]
		private Image _cover;

		protected override void OnEnable()
		{
			IntroBehaviour.IntroFinishedEv  = OnIntroFinished;
			IntroBehaviour.IntroStartedEv   = () =>
			{
				if (this == null || UnityObjectExtensions.Destroyed(this)) { return; }
				_cover.gameObject.Deactivate();
			};
			IntroBehaviour.ShowIntro();
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			IntroBehaviour.IntroFinishedEv = null;
			base.OnDisable();
		}

		private static void OnIntroFinished()
		{
			GameMaster.Switcher.ShowLoadingScreen();
		}
	}
}
