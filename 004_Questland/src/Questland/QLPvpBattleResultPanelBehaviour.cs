using TMPro;
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The arena battle's victory and defeat screens: the result against the battle's enemy hero;
	/// continuing goes back to the win streak after a win streak fight, to the arena otherwise.
	/// </summary>
	public class QLPvpBattleResultPanelBehaviour : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _resultLabel;
		[SerializeField] private TextMeshProUGUI _enemyNameLabel;

		protected override void OnEnable()
		{
			base.OnEnable();

			var battle = GameMaster.World.CurrentBattleInfo;
			// The panel may be enabled as its screen loads, before the switcher names it current: the
			// battle's own result tells the victory from the defeat.
			var won = battle != null && battle.Result == BattleResultType.Win;
			_resultLabel.text = Lexicon.GetByTextTag(won ? "T_VICTORY" : "T_DEFEAT");
			var enemies = battle != null ? battle.GetAllDefenders() : null;
			_enemyNameLabel.text = enemies != null && enemies.Count > 0 && enemies[0] != null ? enemies[0].InitialStats.Name : string.Empty;
		}

		public void OnClickContinue()
		{
			var battle = GameMaster.World.CurrentBattleInfo;
			if (battle != null && battle.Config.Mode == BattleModeType.Winstreak)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.PvpWinstreakScreen);
				return;
			}

			GameMaster.Switcher.ShowArena();
		}
	}
}
