/*
 * Drives a "new" badge that shows either an exclamation mark or a number. On each game event, both
 * values are reset and the exclamation source is queried first. If it returns true, the counter is
 * skipped. Otherwise the counter is queried, and each path ends in SetupValues. Each source can be
 * a plain delegate returning its value or an async one that hands the value to a callback, so the
 * chain may finish later. CreateBadge picks the inactive or normal prefab by config and wires it
 * like the other badge factories.
 */
using System;
using Tornelia.Questland;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLBadgeNewBehaviour : QLBadge
	{
		public QLBadgeNewBehaviour()
		{
		}

		private void Show(QLBadge.Config config)
		{
			this._counterDelegate = config.CounterDelegate;
			this._exclemationDelegate = config.ExclemationDelegate;
			this._counterDelegateAsync = config.CounterDelegateAsync;
			this._exclemationDelegateAsync = config.ExclemationDelegateAsync;
			base.RegisterForEvents(config.Events);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (this._counterDelegate == null && this._exclemationDelegate == null && this._counterDelegateAsync == null && this._exclemationDelegateAsync == null)
			{
				base.ActivateBadge(false);
				return;
			}
			// The reset means a stale value from an earlier event cannot keep the badge visible.
			this._exclemationValue = false;
			this._counterValue = 0;
			this.TryGetExcamationMark();
		}

		private void TryGetExcamationMark()
		{
			// With no exclamation source, it falls straight through to the counter.
			if (this._exclemationDelegate == null && this._exclemationDelegateAsync == null)
			{
				this.TryGetCounter();
				return;
			}
			if (this._exclemationDelegate != null)
			{
				this._exclemationValue = this._exclemationDelegate();
				// A true exclamation ends the chain, so the counter is never asked and stays 0.
				if (this._exclemationValue)
				{
					this.SetupValues();
				}
				else
				{
					this.TryGetCounter();
				}
			}
			if (this._exclemationDelegateAsync != null)
			{
				this._exclemationDelegateAsync(delegate(bool value)
				{
					this._exclemationValue = value;
					if (this._exclemationValue)
					{
						this.SetupValues();
					}
					else
					{
						this.TryGetCounter();
					}
				});
			}
		}

		private void TryGetCounter()
		{
			// With no counter source, SetupValues still runs so the exclamation result, false
			// here, gets applied.
			if (this._counterDelegate == null && this._counterDelegateAsync == null)
			{
				this.SetupValues();
				return;
			}
			if (this._counterDelegate != null)
			{
				this._counterValue = this._counterDelegate();
				this.SetupValues();
			}
			if (this._counterDelegateAsync != null)
			{
				this._counterDelegateAsync(delegate(int value)
				{
					this._counterValue = value;
					this.SetupValues();
				});
			}
		}

		private void SetupValues()
		{
			// The text is written before the visibility check, so it stays current even while the
			// badge is hidden.
			if (this._count != null)
			{
				this._count.text = this._counterValue.ToString();
			}
			// Example: exclamation false and counter 3 gives text "3" and a visible badge. Counter
			// 0 with no exclamation hides it.
			bool isVisible = this._exclemationValue || this._counterValue > 0;
			base.ActivateBadge(isVisible);
			if (!isVisible)
			{
				return;
			}
			if (this._count != null && this._count.gameObject != null)
			{
				// The number is shown only when there is no exclamation, so the mark takes
				// precedence. Exclamation true with counter 5 shows only the mark.
				this._count.gameObject.ChangeActive(!this._exclemationValue && this._counterValue > 0);
			}
			if (this._exclemationMark != null)
			{
				this._exclemationMark.gameObject.ChangeActive(this._exclemationValue);
			}
		}

		public static QLBadgeNewBehaviour CreateBadge(QLBadge.Config config)
		{
			if (config == null || !config.Check())
			{
				return null;
			}
			GameObject template = config.InactiveBadge ? ResourceLoader.LoadQLBadgeNewInactive() : ResourceLoader.LoadQLBadgeNew();
			GameObject badgeObject = UnityEngine.Object.Instantiate<GameObject>(template, config.Parent, false);
			if (badgeObject == null)
			{
				return null;
			}
			ResourceLoader.SetLayer(badgeObject.transform, config.Parent.gameObject.layer);
			badgeObject.transform.localScale = Vector3.one;
			badgeObject.transform.localPosition = Vector3.zero;
			QLBadgeNewBehaviour component = badgeObject.GetComponent<QLBadgeNewBehaviour>();
			component.Show(config);
			component.IsAnimated = true;
			return component;
		}

		[SerializeField]
		private Image _exclemationMark;

		[SerializeField]
		private TextMeshProUGUI _count;

		private QLBadgeCounter _counterDelegate;

		private QLBadgeExclemationMark _exclemationDelegate;

		private QLBadgeCounterAsync _counterDelegateAsync;

		private QLBadgeExclemationMarkAsync _exclemationDelegateAsync;

		private bool _exclemationValue;

		private int _counterValue;
	}
}
