/*
 * Shows a done badge whose visibility comes from a plain delegate returning a bool or from a
 * delegate that reports the bool through a callback. The badge is re-evaluated on each game event
 * it registers for. The factory methods clone a prefab under the config's parent, match the
 * parent's layer, reset scale and position, then call Show and turn on animation.
 */
using System;
using UnityEngine;

namespace Questland
{
	public class QLBadgeDoneBehaviour : QLBadge
	{
		public QLBadgeDoneBehaviour()
		{
		}

		public void Show(QLBadge.Config config)
		{
			this._doneDelegate = config.DoneDelegate;
			this._doneDelegateAsync = config.DoneDelegateAsync;
			base.RegisterForEvents(config.Events);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			// With neither delegate set, the badge is hidden and nothing is evaluated.
			if (this._doneDelegate == null && this._doneDelegateAsync == null)
			{
				base.ActivateBadge(false);
				return;
			}
			this._done = false;
			if (this._doneDelegate != null)
			{
				this._done = this._doneDelegate();
				base.ActivateBadge(this._done);
			}
			if (this._doneDelegateAsync != null)
			{
				// The callback may fire later, and the badge is updated only when the value
				// arrives.
				this._doneDelegateAsync(delegate(bool value)
				{
					this._done = value;
					base.ActivateBadge(this._done);
				});
			}
		}

		public static QLBadgeDoneBehaviour CreateBadge(QLBadge.Config config)
		{
			return QLBadgeDoneBehaviour.Create(ResourceLoader.LoadQLBadgeDone(), config);
		}

		/// <summary>
		/// The created component is not returned to the caller.
		/// </summary>
		public static void CreateChatBadge(QLBadge.Config config)
		{
			QLBadgeDoneBehaviour.Create(ResourceLoader.LoadQLBadgeChat(), config);
		}

		/// <summary>
		/// Returns null when the config is null, fails Check, or when instantiation yields null.
		/// </summary>
		private static QLBadgeDoneBehaviour Create(GameObject template, QLBadge.Config config)
		{
			if (config == null || !config.Check())
			{
				return null;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(template, config.Parent, false);
			if (gameObject == null)
			{
				return null;
			}
			ResourceLoader.SetLayer(gameObject.transform, config.Parent.gameObject.layer);
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
			QLBadgeDoneBehaviour component = gameObject.GetComponent<QLBadgeDoneBehaviour>();
			component.Show(config);
			component.IsAnimated = true;
			return component;
		}

		/// <summary>
		/// Replaces only the plain delegate and re-evaluates at once. The null event is passed
		/// through unused.
		/// </summary>
		public void OverrideDoneDelegate(QLBadgeDone doneDelegate)
		{
			this._doneDelegate = doneDelegate;
			this.OnGameEvent(null);
		}

		private QLBadgeDone _doneDelegate;

		private QLBadgeDoneAsync _doneDelegateAsync;

		private bool _done;
	}
}
