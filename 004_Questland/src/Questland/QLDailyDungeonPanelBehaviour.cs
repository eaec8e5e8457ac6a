using TMPro;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The daily dungeon screen: asks the server for the day's dungeon boss when shown, and counts
	/// down to the time the daily bosses change.
	/// </summary>
	public class QLDailyDungeonPanelBehaviour : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _timerLabel;

		private int _secondsLeft = -1;

		protected override void OnEnable()
		{
			base.OnEnable();
			_secondsLeft = -1;
			GameMaster.Network.SendRequest(BossRequest());
		}

		/// <summary>The request for the day's boss of this screen.</summary>
		protected virtual HTTPRequest BossRequest()
		{
			return new BossesGetDailyDungeonBossRequest();
		}

		private void Update()
		{
			var secondsLeft = Timer.HasTimer(TimerType.TowerReload) ? Timer.GetSecondsLeft(TimerType.TowerReload) : 0;
			if (secondsLeft == _secondsLeft)
			{
				return;
			}

			_secondsLeft = secondsLeft;
			_timerLabel.text = secondsLeft > 0 ? StringFormatter.TimeWithSymbols(secondsLeft) : string.Empty;
		}
	}
}
