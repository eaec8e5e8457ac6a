/*
 * Drives a shop button whose blocker shows a countdown until the first battle event mode begins.
 * Each frame, Update turns the blocker off while any mode is available or once the countdown has
 * run out, and otherwise shows the blocker with the timer text. Setup shows or hides the whole
 * button by a game flag, and a click opens the event barter shop.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class BattleEventTradeShopButtonBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _timer = null;
		[SerializeField]
		private SwitchBehaviour _blocker = null;

		private const string TIMER_FORMAT = "{0} {1}";
		/// <summary>
		/// Holds the last countdown value, so the blocker and text change only when the
		/// whole-second value changes. Because it starts at 0, a first reading of 0 returns early
		/// and leaves the blocker as it was.
		/// </summary>
		private int _secondsLeft = 0;

		private void Update()
		{
			if (GameMaster.World.BattleEvent.IsAnyGameModeCurrentlyAvailable())
			{
				_blocker.SetValue(false, false);
				return;
			}

			int secondsLeft = GameMaster.World.BattleEvent.GetSecondsLeftTillFirstModeBegin();
			if (secondsLeft == _secondsLeft)
				return;
			_secondsLeft = secondsLeft;

			if (secondsLeft <= 0)
			{
				_blocker.SetValue(false, false);
				return;
			}

			_blocker.SetValue(true, false);
			_timer.gameObject.Activate();
			_timer.text = string.Format(TIMER_FORMAT, QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(secondsLeft, false, false, false, false));
		}

		public void Setup()
		{
			gameObject.ChangeActive(GameMaster.Flags.AreBossesAndMultipliersEnabled);
		}

		public void OnClickButton()
		{
			GameMaster.Switcher.GoToPlace(Place.BarterShopEvent, Tornelia.Questland.Battle.BattleLocationType.Unknown, null, null);
		}
	}
}
