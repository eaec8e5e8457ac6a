using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The arena's win streak screen: the streak, the enemies offered for it (asked for when shown,
	/// shuffled for gems), a fight against one of them on the arena battle screen, and the reward of
	/// the streak's tier reached last.
	/// </summary>
	public class QLPvpWinstreakPanelBehaviour : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _winstreakLabel;
		[SerializeField] private Transform _enemiesParent;
		[SerializeField] private QLPvpOpponentSlot _enemyTemplate;

		private readonly List<QLPvpOpponentSlot> _enemySlots = new List<QLPvpOpponentSlot>();

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewWinstreakEnemies);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Setup();
			GameMaster.Network.SendRequest(new PvpGetWinstreakEnemiesRequest());
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.NewWinstreakEnemies && gameObject.activeInHierarchy)
			{
				Setup();
			}

			base.OnGameEvent(gameEvent);
		}

		private void Setup()
		{
			_winstreakLabel.text = GameMaster.World.Winstreak.Winstreak.ToString();

			var enemies = GameMaster.World.Winstreak.GetWinstreakEnemies();
			for (int i = 0; i < enemies.Count; i++)
			{
				if (_enemySlots.Count <= i)
				{
					_enemySlots.Add(Instantiate(_enemyTemplate, _enemiesParent, false));
				}

				_enemySlots[i].gameObject.SetActive(true);
				_enemySlots[i].Setup(new QLPvpOpponentSlot.Config
				{
					Id = enemies[i].HeroId,
					Name = enemies[i].HeroName,
					Level = enemies[i].HeroLevel,
					Power = enemies[i].HeroPower
				});
			}

			for (int i = enemies.Count; i < _enemySlots.Count; i++)
			{
				_enemySlots[i].gameObject.SetActive(false);
			}
		}

		public void OnClickShuffle()
		{
			var price = new Currency(0, GameMaster.World.Config.PriceWinstreakShuffle);
			if (!HeroActivity.HasEnoughMoney(price, null, null, "winstreak_shuffle"))
			{
				return;
			}

			GameMaster.Hero.Stats.SpendMoney(price);
			GameMaster.Network.SendRequest(new PvpGetWinstreakEnemiesRequest(true));
		}

		/// <summary>
		/// The fight's battle comes with the answer; the arena battle screen plays it and sends
		/// nothing at its end for a win streak fight.
		/// </summary>
		public void OnClickFight(int enemyIndex)
		{
			var enemies = GameMaster.World.Winstreak.GetWinstreakEnemies();
			if (enemyIndex < 0 || enemyIndex >= enemies.Count)
			{
				return;
			}

			if (GameMaster.World.PvpMaintenance.IsLocked)
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_ARENA_MAINTENANCE_IS_PLANNED_ALERT_BATTLE_BEGIN);
				return;
			}

			GameMaster.Network.SendRequest(new PvpWinstreakFightRequest(enemies[enemyIndex].HeroId), (PvpWinstreakFightRequest request) =>
			{
				if (GameMaster.World.CurrentBattleInfo != null)
				{
					GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ArenaBattle);
				}
			});
		}

		/// <summary>
		/// Claims the reward of the highest tier the streak has reached.
		/// </summary>
		public void OnClickClaimReward()
		{
			WinstreakReward reached = null;
			foreach (var reward in GameMaster.World.PvpRewards.GetWinstreakRewards())
			{
				if (reward.IsTaken)
				{
					reached = reward;
				}
			}

			if (reached == null)
			{
				return;
			}

			GameMaster.Network.SendRequest(new PvpGetWinstreakRewardRequest(reached.Number), (PvpGetWinstreakRewardRequest request) =>
			{
				reached.Claim(Setup);
			});
		}
	}
}
