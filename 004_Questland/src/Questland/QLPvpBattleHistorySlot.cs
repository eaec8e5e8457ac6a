using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// One battle of the arena's history: the enemy, how long ago, and won, lost or neither (a draw).
	/// </summary>
	public class QLPvpBattleHistorySlot : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _date;
		[SerializeField] private GameObject _won;
		[SerializeField] private GameObject _lost;

		public void Set(PvpBattleHistoryEntry battle)
		{
			if (battle == null)
			{
				gameObject.Deactivate();
				return;
			}

			gameObject.Activate();
			RankingPosition enemy = battle.HeroProfile;
			_name.text = enemy == null ? string.Empty : string.Format("{0}\nLevel: {1}", enemy.HeroName, enemy.HeroLevel);
			_date.text = StringFormatter.TimeTillNow(battle.BattleTimestamp);
			_won.ChangeActive(battle.IsWon);
			_lost.ChangeActive(!battle.IsWon && !battle.IsDraw);
		}
	}
}
