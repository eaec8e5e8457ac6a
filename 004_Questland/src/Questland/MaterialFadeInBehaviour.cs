using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Fades the object's renderers in from transparent when it is enabled (or out, when Reversed)
	/// over FadeTime seconds; the object can be switched off when the fade ends.
	/// </summary>
	public class MaterialFadeInBehaviour : MonoBehaviour
	{
		public float FadeTime = 0.5f;
		public bool Reversed;
		public bool DisableOnFinish;

		private TweenRendererColor[] _tweens = new TweenRendererColor[0];

		private void OnEnable()
		{
			Restart();
		}

		private void OnDisable()
		{
			StopTweens();
		}

		/// <summary>Starts the fade again from its beginning.</summary>
		public void Restart()
		{
			StopTweens();

			var tweens = new List<TweenRendererColor>();
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
			{
				var material = renderer.material;
				if (material == null)
				{
					continue;
				}
				var color = material.color;
				var tween = new TweenRendererColor(renderer, new Color(color.r, color.g, color.b, 0f), new Color(color.r, color.g, color.b, 1f))
				{
					Time = FadeTime,
					Reversed = Reversed,
					Creator = this,
				};
				tweens.Add(tween);
			}

			_tweens = tweens.ToArray();
			if (_tweens.Length == 0)
			{
				OnFadeFinished();
				return;
			}

			_tweens[0].OnFinish = OnFadeFinished;
			foreach (var tween in _tweens)
			{
				tween.Play();
			}
		}

		private void OnFadeFinished()
		{
			if (DisableOnFinish && this != null)
			{
				gameObject.SetActive(false);
			}
		}

		private void StopTweens()
		{
			foreach (var tween in _tweens)
			{
				tween.Stop();
			}
			_tweens = new TweenRendererColor[0];
		}
	}
}
