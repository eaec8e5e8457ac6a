/*
 * Shows the player's battle event championship standing: a trophy count from an inventory item,
 * plus the reward tier name and image. Enabling paints at once, then asks the tier rankings
 * service to refresh a missing or stale ranking and paint again. Hero inventory and stats events
 * also repaint. The tier arrives through an asynchronous quests group ranking callback, and the
 * group it used is kept for the navigation button.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class BattleEventChampionshipRanking : ExtendedMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _currentTierName;
		[SerializeField] private SpriteLoader _currentTierImage;
		[SerializeField] private TextMeshProUGUI _trophiesAmount;
		[SerializeField] private string _rankingType = default;
		[SerializeField] private TiersSettings _settings = default;


		private TierRankings _tierRankings;
		private TierRankings TierRankings => _tierRankings ?? (_tierRankings = Di.Resolve<TierRankings>());

		private TierRanking _tierRanking;
		/// <summary>
		/// A null lookup result is not cached, because ?? assigns null again, so the lookup repeats
		/// on each access until a ranking exists.
		/// </summary>
		private TierRanking TierRanking => _tierRanking ?? (_tierRanking = TierRankings.GetByRankingType(_rankingType, false));

		private TiersSettings.TierRankingsSetup _rankingSetup;
		
		private QuestsGroup _questsGroup;


		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.HeroStatsChanged);
			base.CustomAwake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
				case GameEventType.HeroStatsChanged:
					Setup();
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		protected override void CustomOnEnable()
		{
			base.CustomOnEnable();

			// Read before Setup because SetupScore depends on it; when it is null the trophy label
			// is emptied.
			_rankingSetup = _settings.GetTierRankingSetup(_rankingType);
			if (_rankingSetup == null)
			{
				GLog.Warning($"Tier ranking setup is null", $"Tier ranking setup null for type: {_rankingType}");	
			}

			Setup();

			if (TierRanking == null || TierRanking.IsNeededToBeRefreshed)
			{
				TierRankings.Refresh("battle_event", Setup);	
			}
		}

		private void Setup()
		{
			if (this == null) //For some reason in rare cases Enable is called before destroying instance
			{
				return;
			}
			
			SetupScore();
			SetupQuestsGroup();
		}

		private void SetupScore()
		{
			if (_rankingSetup == null)
			{
				_trophiesAmount.text = string.Empty;
				return;
			}
			
			_trophiesAmount.text = StringFormatter.StatNumber(GameMaster.World.Items.ItemAmount(_rankingSetup.ScoreItemTemplateId));
		}

		/// <summary>
		/// OrderByDescending on a bool ranks true first and is stable, so the first available
		/// championship among active groups wins, else the first inactive one.
		/// </summary>
		private void SetupQuestsGroup()
		{
			//first championship, active ones preferred
			_questsGroup = GameMaster.World.QuestsGroups
				.GetAllAvailable()
				.OrderByDescending(x => x.IsActive)
				.FirstOrDefault(x => x.IsChampionship);

			if (_questsGroup == null)
			{
				GLog.Warning("Battle Event ranking error: no championship quests group found.");
				_currentTierName.text = "N/A";
				_currentTierImage.ClearImage();
				return ;
			}

			//request to refresh the quests group (and repaint if changed)
			_questsGroup.RefreshAndGetRanking(list =>
			{
				// The callback may run after this component is destroyed; Unity's overloaded
				// equality makes a destroyed component compare equal to null.
				if (this == null) {
					return;
				}
				
				if (list == null)
				{
					_currentTierName.text = "N/A";
					_currentTierImage.ClearImage();
					return;
				}
			
				//get the user's rank inside the position list received from the server
				var playerPosition = list.GetMyPosition();
				if (playerPosition == null)
				{
					_currentTierName.text = "UNRANKED";
					_currentTierImage.ClearImage();
					return; //player not ranked
				}

				// The tier comes from the quests group itself, not from the position just read;
				// the position only feeds the warning.
				var tier = _questsGroup.GetMyRewardsTier();
				if (tier == null)
				{
					_currentTierName.text = "INVALID POS";
					_currentTierImage.ClearImage();
					GLog.Warning("Battle Event ranking error: no rewards tier found for given position found", "pos: ", playerPosition.Position);
					return;
				}

				_currentTierName.text = tier.Name;
				_currentTierImage.LoadSprite(tier.TierImageGraphicsId);
			}, false);
		}

		public void GoToBattleEventChampionship()
		{
			if (_questsGroup == null)
			{
				return;
			}
			
			// The target is passed through a static field, so it is set before the screen switch.
			QLQuestsGroupDetailsPanelRoot.TargetQuestsGroup = new QLQuestsGroupDetailsPanelRoot.TargetQuestsGroupInfo
			{
				QuestsGroup = _questsGroup,
				GoToRanking = true
			};
			
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.QuestsGroupDetailsPanel);
		}
	}
}
