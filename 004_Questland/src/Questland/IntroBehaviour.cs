/*
 * Plays an intro held in an additively loaded scene, then hands control back when it ends.
 * ShowIntro subscribes OnSceneLoaded and loads the intro scene. The instance in that scene
 * registers IntroSceneLoadedEv in Awake, and OnSceneLoaded invokes it to start RunIntroAnimator.
 * The start and finish hooks are static one-shot delegates that other components assign, and each
 * is cleared after it fires. IntroFinished can be reached through the animation, the skip button
 * or Skip; it restores fog, stops audio and unloads the scene before firing the finish hook.
 */
using System;
using System.Collections;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
	public class IntroBehaviour : MonoBehaviour
	{
		private static bool IS_INTRO_ENABLED = false;
		private const float WAIT_AFTER_ANIMATION_FINISHED = 3;
		private const string INTRO_SCENE_NAME = "intro";

		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private AudioSource[] _audio;

		public static Action IntroFinishedEv;
		public static Action IntroStartedEv;
		private static event Action IntroSceneLoadedEv;

		private bool _oldRenderSettingsFog = false;

		public bool FinishingFromButton { get; set; }
		public static bool Running { get; private set; }
		public static bool Finished { get; private set; }
		public static bool ForceShowOnce { get; set; }
		public static bool ShouldRunIntro
		{
			get
			{
				// True only when IS_INTRO_ENABLED is set and either a forced show is pending, or
				// no hero exists and Finished is still unset.
				return IS_INTRO_ENABLED && (ForceShowOnce || (!GameplaySettings.HeroCreated.Get() && !Finished));
			}
		}

		private void Awake()
		{
			// The static delegate outlives this component, so the callback checks that the
			// component has not been destroyed between registration and the scene-load
			// notification.
			IntroSceneLoadedEv = () =>
			{
				if (this == null || UnityObjectExtensions.Destroyed(this)) { return; }
				StartCoroutine(RunIntroAnimator());
			};
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		private IEnumerator RunIntroAnimator()
		{
			if (IntroStartedEv != null)
			{
				IntroStartedEv();
				IntroStartedEv = null;
			}
			ForceShowOnce   = false;
			_oldRenderSettingsFog = RenderSettings.fog;
			RenderSettings.fog = false;
			_animator.enabled = true;
			foreach (var i in _audio)
			{
				i.Play();
			}

			Running = true;
			yield return null;
		}

		public void PlaySound(int soundIdx) => _audio[soundIdx].Play();

		public void IntroFinishedFromButton()
		{
			FinishingFromButton = true;
			StartCoroutine(IntroFinished());
		}

		public IEnumerator IntroFinished()
		{
			_animator.enabled = false;
			if (!FinishingFromButton)
			{
				// A finish that does not come from the button waits 3 seconds of real time,
				// unaffected by timescale, before cleanup. A button finish skips this wait.
				yield return new WaitForSecondsRealtime(WAIT_AFTER_ANIMATION_FINISHED);
			}
			RenderSettings.fog = _oldRenderSettingsFog;
			Finished          = true;
			Running           = false;

			foreach (var i in _audio) { i.Stop(); }

			var asyncOp = SceneManager.UnloadSceneAsync(INTRO_SCENE_NAME);
			while (asyncOp != null && !asyncOp.isDone)
			{
				yield return null;
			}

			if (IntroFinishedEv != null)
			{
				IntroFinishedEv.Invoke();
				IntroFinishedEv = null;
			}
		}

		public static void ShowIntro()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
			SceneManager.LoadSceneAsync(INTRO_SCENE_NAME, LoadSceneMode.Additive);
		}

		public static void Skip()
		{
			var intro = FindObjectOfType<IntroBehaviour>();
			if (intro != null)
			{
				intro.StartCoroutine(intro.IntroFinished());
			}
		}

		public static void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
		{
			if (scene.name != INTRO_SCENE_NAME || IntroSceneLoadedEv == null) { return; }
			Running = true;
			IntroSceneLoadedEv();
			IntroSceneLoadedEv = null;
		}
	}
}
