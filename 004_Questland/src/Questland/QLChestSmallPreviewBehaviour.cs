using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// A small card of one chest sub-event in a chest group: the chest's name and the time left of
	/// its event tab. Pressing it opens that chest; a talents loot sub-event opens its event panel.
	/// Cards are pooled by the group, so Setup(null) empties a card that is hidden.
	/// </summary>
	public class QLChestSmallPreviewBehaviour : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _timer;

		private SubEvent _subEvent;

		public SubEvent SubEvent
		{
			get { return _subEvent; }
		}

		public void Setup(SubEvent subEvent)
		{
			_subEvent = subEvent;
			if (_name != null)
			{
				_name.text = subEvent != null && subEvent.Chest != null ? subEvent.Chest.Name : string.Empty;
			}

			UpdateTimer();
		}

		/// <summary>
		/// Cards alternate sides by their sorted place: even indexes hang from the left edge,
		/// odd ones from the right, both from the top.
		/// </summary>
		public void SetPivotAndAnchor(int index)
		{
			var rect = transform as RectTransform;
			if (rect == null)
			{
				return;
			}

			float x = index % 2 == 0 ? 0f : 1f;
			rect.pivot = new Vector2(x, 1f);
			rect.anchorMin = new Vector2(x, 1f);
			rect.anchorMax = new Vector2(x, 1f);
		}

		private void Update()
		{
			UpdateTimer();
		}

		private void UpdateTimer()
		{
			if (_timer == null)
			{
				return;
			}

			var tab = _subEvent != null ? _subEvent.GetTab() : null;
			_timer.text = tab != null && !tab.IsExpired ? StringFormatter.TimeWithSymbols(tab.SecondsLeft) : string.Empty;
		}

		public void OnClick()
		{
			if (_subEvent == null)
			{
				return;
			}

			if (_subEvent.Chest != null)
			{
				GameMaster.Switcher.ShowChestOpening(_subEvent.Chest);
			}
			else
			{
				GameMaster.Switcher.ShowEventPanel(new[] { _subEvent.Type });
			}
		}
	}
}
