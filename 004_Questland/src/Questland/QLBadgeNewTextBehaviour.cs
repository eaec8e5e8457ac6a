/*
 * Shows a localized "I_NEW" label when its delegate reports something new, re-evaluated on each
 * registered game event. The label colour comes from the config's highlight flag. Unlike the other
 * badge factories, this one returns null when the prefab fails to load and creates the badge
 * without animation.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLBadgeNewTextBehaviour : QLBadge
	{
		public QLBadgeNewTextBehaviour()
		{
		}

		private void Show(QLBadge.Config config)
		{
			this._newTextDelegate = config.NewTextDelegate;
			this._highlight = config.NewTextHighlight;
			base.RegisterForEvents(config.Events);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			// Without a delegate, the badge is hidden and the label is left untouched.
			if (this._newTextDelegate == null)
			{
				base.ActivateBadge(false);
				return;
			}
			bool hasNew = this._newTextDelegate();
			// The colour and text are reapplied on every event, so a changed flag or language
			// shows up on the next evaluation.
			this._label.color = (this._highlight ? this._highlightedColor : this._normalColor);
			this._label.text = Lexicon.GetByTextTag("I_NEW");
			// The label and the badge are toggled together from the same result.
			this._label.gameObject.ChangeActive(hasNew);
			base.ActivateBadge(hasNew);
		}

		public static QLBadgeNewTextBehaviour CreateBadge(QLBadge.Config config)
		{
			if (config == null || !config.Check())
			{
				return null;
			}
			GameObject template = ResourceLoader.LoadQLBadgeNewText();
			if (template == null)
			{
				return null;
			}
			GameObject badgeObject = UnityEngine.Object.Instantiate<GameObject>(template, config.Parent, false);
			if (badgeObject == null)
			{
				return null;
			}
			ResourceLoader.SetLayer(badgeObject.transform, config.Parent.gameObject.layer);
			badgeObject.transform.localScale = Vector3.one;
			badgeObject.transform.localPosition = Vector3.zero;
			QLBadgeNewTextBehaviour component = badgeObject.GetComponent<QLBadgeNewTextBehaviour>();
			component.Show(config);
			component.IsAnimated = false;
			return component;
		}

		[SerializeField]
		private TextMeshProUGUI _label;

		[SerializeField]
		private Color _normalColor;

		[SerializeField]
		private Color _highlightedColor;

		private QLBadgeNewText _newTextDelegate;

		private bool _highlight;
	}
}
