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

			var renderers = GetComponentsInChildren<Renderer>(true);
			_tweens = new TweenRendererColor[renderers.Length];
			for (int i = 0; i < renderers.Length; i++)
			{
				var color = renderers[i].material.color;
				var opaque = new Color(color.r, color.g, color.b, 1f);
				var clear = new Color(color.r, color.g, color.b, 0f);
				var tween = new TweenRendererColor(renderers[i], clear, opaque)
				{
					Time = FadeTime,
					Reversed = Reversed,
					Creator = this,
				};
				if (i == 0)
				{
					tween.OnFinish = OnFadeFinished;
				}
				_tweens[i] = tween;
				tween.Play();
			}

			if (renderers.Length == 0)
			{
				OnFadeFinished();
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
