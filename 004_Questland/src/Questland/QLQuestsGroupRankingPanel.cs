/*
 * Shows a ranking list for an IRankingSource. Setup can first ask the source to refresh its
 * ranking. A coroutine then loads every tier and chest sprite, builds a TiersSettings in memory
 * from the source's rewards, and fills a looping grid. The grid holds two kinds of item: tier
 * header rows (MiniEventRewards) and player rows (IPlayerRankingPosition). SetupRanked records
 * which grid indexes hold headers in _indexesOfTierSlots, and SetComponent reads that set whenever
 * the grid binds a slot. When the source returns no tier for the player, a progress bar toward the
 * score needed to be ranked is shown instead.
 */
using System;
using System.Collections;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using Tornelia.Stone.Resources;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class QLQuestsGroupRankingPanel : ExtendedMonoBehaviour {
		/// <summary>
		/// Ranking type key for the single TierRankingsSetup built in CreateSettings and for the
		/// lookup in SetComponent, which finds that setup only while both use the same value.
		/// </summary>
		private static string _selectedType = "quest_event_ranking";

		[SerializeField] private TextMeshProUGUI _timerLabel = null;
		[SerializeField] private ScrollRectEx _rankingScroll = null;
		[SerializeField] private TierRankingPositionSlotBehaviour _rankPositionPrefab = null;
		[SerializeField] private QLLoopGrid _grid = null;
		[SerializeField] private SwitchBehaviour _isRefreshing = null;
		[SerializeField] private QLChampionshipsProgressInfo _progressInfo = null;
		[SerializeField] private SwitchBehaviour _rankingAvailableSwitch = null;
		[SerializeField] private TextMeshProUGUI _currentScoreText = null;
		[SerializeField] private QLProgressBar _progressBarToBeRanked = null;
		[SerializeField] private TextMeshProUGUI _requiredScoreText = null;

		/// <summary>
		/// Grid indexes that hold tier headers rather than players; SetupRanked clears and rebuilds
		/// it each time it refills the grid.
		/// </summary>
		private readonly HashSet<int> _indexesOfTierSlots = new HashSet<int>();
		/// <summary>
		/// Sprites keyed by graphics id, filled by LoadSprite and read by CreateSettings; ids
		/// already present are not requested again.
		/// </summary>
		private readonly Dictionary<int, Sprite> _loadedSprites = new Dictionary<int, Sprite>();

		private IRankingSource _rankingSource = null;
		private TiersSettings _settings;

		private int _secondsTillEnd;
		private int _lastSeconds;
		/// <summary>
		/// Scroll fraction of the player's row from the last SetupRanked, reused by
		/// ReturnToPlayerPosition.
		/// </summary>
		private float _currentRankingProgress;

		protected override void CustomAwake() {
			// The grid creates and rebinds its slots only through these callbacks, so they are
			// registered before any item is added.
			_grid.OnGridItemCreateDelegate += CreateSlot;
			_grid.OnUpdateGridItemDelegate += SetComponent;

			_isRefreshing.SetValue(true, false);

			base.CustomAwake();
		}

		/// <summary>
		/// Items at indexes listed in _indexesOfTierSlots are tier headers and go to SetTierSlot
		/// with a rewards-popup action, which is null when the item is not a MiniEventRewards;
		/// every other index is bound as a player row. _settings is read on every call, so
		/// CreateSettings has to run first.
		/// </summary>
		private void SetComponent(object item, MonoBehaviour behaviour, int slotIndex) {
			TierRankingPositionSlotBehaviour rankingPositionBehaviour = behaviour as TierRankingPositionSlotBehaviour;

			TiersSettings.TierRankingsSetup rankingSetup = 
				_settings.GetTierRankingSetup(_selectedType);
			
			if (_indexesOfTierSlots.Contains(slotIndex)) {
				MiniEventRewards rewards = item as MiniEventRewards;
				
				if (rankingPositionBehaviour != null) {
					rankingPositionBehaviour.SetTierSlot(rewards, rankingSetup);
					rankingPositionBehaviour.ShowRewardsPopupAction = rewards == null ? null : new Action(rewards.ShowRewardsPopup);
				}

				return;
			}

			IPlayerRankingPosition position = item as IPlayerRankingPosition;

			if (rankingPositionBehaviour != null) {
				rankingPositionBehaviour.Set(position, rankingSetup);
			}
		}

		private MonoBehaviour CreateSlot() {
			return Instantiate(_rankPositionPrefab, _grid.transform, false);
		}

		/// <summary>
		/// The source is stored even when null, so later calls see null. With sendGetRankingRequest
		/// the rest of loading waits for the source's reply, and the reply is dropped if this panel
		/// was destroyed in the meantime.
		/// </summary>
		public void Setup(IRankingSource questsGroup, bool sendGetRankingRequest) {
			_rankingSource = questsGroup;

			if (questsGroup == null) {
				GLog.Error("Could not set up quests group ranking: quests group is null");
				return;
			}
			_isRefreshing.SetValue(true, false);

			if (sendGetRankingRequest) {
				_rankingSource.SendGetRankingRequest(() => {
					if (this == null || this.Destroyed()) {
						return;
					}
					ContinueLoading();
				}, true);
			} else {
				ContinueLoading();
			}
		}

		private void ContinueLoading() {
			// The coroutine runs through CoroutineRunner rather than StartCoroutine on this
			// component, so COR_ContinueLoading itself checks whether the panel still exists once
			// the sprites have loaded.
			CoroutineRunner.Run(COR_ContinueLoading());
		}

		private IEnumerator COR_ContinueLoading() {
			yield return COR_LoadAllGraphics();
			if (this == null) {
				yield break;
			}
			// Sprites load first because CreateSettings copies them out of _loadedSprites.
			CreateSettings();
			SetupRanking(true);
			_isRefreshing.SetValue(false, true);
		}

		/// <summary>
		/// Builds one TierSetup per reward, in the source's order, and leaves a missing sprite as
		/// null. A reward without a name is labelled from its range: Min 4 and Max 10 give "4 -
		/// 10", and Min 1 and Max 1 give "1".
		/// </summary>
		private void CreateSettings() {
			_settings = ScriptableObject.CreateInstance<TiersSettings>();
			_settings.TiersSetup = new List<TiersSettings.TierSetup>();
			MiniEventRewards[] rewards = _rankingSource.GetRewards() ?? new MiniEventRewards[0];
			for (int i = 0; i < rewards.Length; i++) {
				MiniEventRewards reward = rewards[i];
				Sprite chestSprite;
				_loadedSprites.TryGetValue(reward.ChestImageGraphicsId, out chestSprite);
				Sprite cupSprite;
				_loadedSprites.TryGetValue(reward.TierImageGraphicsId, out cupSprite);
				string rankingName = reward.Name;
				if (string.IsNullOrEmpty(reward.Name)) {
					if (reward.Min == reward.Max) {
						rankingName = reward.Min.ToString();
					} else {
						rankingName = reward.Min + " - " + reward.Max;
					}
				}
                
				// NextTierCupSprite takes the cup of the reward before this one, so the first tier
				// gets none.
				Sprite previousCupSprite = null;
				if (i - 1 >= 0) {
					_loadedSprites.TryGetValue(rewards[i - 1].TierImageGraphicsId, out previousCupSprite);
				}
                
				_settings.TiersSetup.Add(new TiersSettings.TierSetup {
					TranslateName = false,
					TierNameTag = rankingName,
					Index = i,
					ShowRankLabel = false,
					ChestSprite = chestSprite,
					CupSprite = cupSprite,
					NextTierCupSprite = previousCupSprite,
				});
			}
			// Only one ranking setup exists, keyed by _selectedType, and SetComponent looks it up
			// for every slot.
			_settings.TiersRankingsSetup = new List<TiersSettings.TierRankingsSetup> {
				new TiersSettings.TierRankingsSetup {
					RankingType = _selectedType,
					ScoreItemTemplateId = 0,
					ScoreSprite = null,
				}
			};
		}

		/// <summary>
		/// Requests every distinct tier and chest graphics id at once, then waits. A finished load
		/// sets its entry in graphicsToLoad to 0. The wait loop stays on an entry, yielding one
		/// frame at a time, until that entry is 0, then moves to the next, so it ends only when
		/// every load is done, whatever order they finish in.
		/// </summary>
		private IEnumerator COR_LoadAllGraphics() {
			MiniEventRewards[] rewards = _rankingSource.GetRewards();
			if (rewards == null) {
				GLog.Warning("Mini event rewards is null");
				yield break;
			}
			int[] graphicsToLoad = rewards.Select(x => x.TierImageGraphicsId).Concat(rewards.Select(x => x.ChestImageGraphicsId)).Distinct().ToArray();
			for (int i = 0; i < graphicsToLoad.Length; i++) {
				int graphicsId = graphicsToLoad[i];
				// Holds a copy of i for the closure, because all iterations of a for loop share
				// one i and every callback would otherwise see its final value.
				int index = i;
				LoadSprite(graphicsId, () => {
					graphicsToLoad[index] = 0;
				});
			}
			int waitIndex = 0;
			while (waitIndex < graphicsToLoad.Length) {
				if (graphicsToLoad[waitIndex] != 0) {
					yield return null;
				} else {
					waitIndex++;
				}
			}
			yield return null;
		}

		/// <summary>
		/// Ids that are 0 or already cached finish at once. The loader callback calls finished in
		/// every branch, including a destroyed panel or a resource without a texture, so the wait
		/// in COR_LoadAllGraphics does not stall on a failed load.
		/// </summary>
		private void LoadSprite(int graphicsId, Action finished) {
			if (graphicsId == 0 || _loadedSprites.ContainsKey(graphicsId)) {
				finished();
				return;
			}
			GameMaster.Resources.GetAssetBundle(graphicsId, delegate(ResourceInfo resource, Action onFinish) {
				if (this == null || this.Destroyed()) {
					onFinish();
					finished();
					return;
				}
				if (resource != null && resource.Texture != null) {
					Sprite sprite = Sprite.Create(
						resource.Texture,
						new Rect(0, 0, resource.Texture.width, resource.Texture.height),
						new Vector2(resource.Texture.width / 2f, resource.Texture.height / 2f)
					);
					_loadedSprites[graphicsId] = sprite;
				}
				finished();
				onFinish();
			});
		}

		/// <summary>
		/// The player counts as ranked when the source returns a tier for them; the switch then
		/// chooses between the ranked list and the unranked progress view.
		/// </summary>
		private void SetupRanking(bool firstEnter = false) {
			bool setupRanked = false;
			if (_rankingSource != null) {
				setupRanked = _rankingSource.GetMyRewardsTier() != null;
			}
			_rankingAvailableSwitch.SetValue(setupRanked, false);
			if (setupRanked) {
				SetupRanked(firstEnter);
			} else {
				SetupUnranked();
			}
		}

		/// <summary>
		/// Shows the player's score against the ranking threshold: a score of 250 with 1000
		/// required puts the bar at 0.25, and a threshold of 0 shows a full bar. The bar is only
		/// set when _currentScoreText exists.
		/// </summary>
		private void SetupUnranked() {
			long pointsRequired = _rankingSource.PointsRequiredForRanking;
			if (_currentScoreText != null) {
				long score = _rankingSource.GetCurrentScore();
				_currentScoreText.text = StringFormatter.StatNumber(score);
				float progress = 1;
				if (pointsRequired != 0) {
					progress = (float) ((double) score / (double) pointsRequired);
				}
				_progressBarToBeRanked.Value = progress;
			}
			if (_requiredScoreText != null) {
				_requiredScoreText.text = StringFormatter.StatNumber(pointsRequired);
			}
		}
		
		/// <summary>
		/// Rebuilds the grid by following the ladder in order. Before each player row, a header is
		/// inserted for every reward whose Min equals that position, and the header's grid index is
		/// recorded. position counts every grid item, headers included, so tiers 1-1 and 2-5 give
		/// header, rank 1, header, rank 2, rank 3, with headers at indexes 0 and 2.
		/// </summary>
		private void SetupRanked(bool firstEnter) {
			IRankingList ranking = _rankingSource.GetRanking();

			if (ranking == null) {
				GLog.Warning("Ranking list is null");
				return;
			}

			_grid.gameObject.Activate();

			IPlayerRankingPosition[] ladder = ranking.Ladder;
			MiniEventRewards[] rewards = _rankingSource.GetRewards();

			int position = 0;
			_grid.RemoveAllGridItems();
			_indexesOfTierSlots.Clear();

			float rankingProgress = 0f;
			long tierScore = 0;
			for (int i = 0, arLength = ladder.Length; i < arLength; i++) {
				IPlayerRankingPosition pos = ladder[i];
				bool isMe = pos.PlayerId == GameMaster.Hero.ID;

				// The reward objects are written to in place with their index, the player's tier
				// data and the required score, which the header slots then display.
				if (rewards != null) {
					for (int j = 0; j < rewards.Length; j++) {
						MiniEventRewards reward = rewards[j];
						reward.IndexValue = j;

						// In the player's own tier, progress is their score divided by tierScore,
						// the score of the last rank of the tier before. For example, tiers 1-1
						// and 2-5 with rank 1 scoring 900 and the player at rank 3 scoring 450
						// give 0.5. Progress stays unset while tierScore is 0, as in the top tier.
						if (isMe && reward.Min <= pos.Position && reward.Max >= pos.Position) {
							reward.IsMyTierValue = true;
							reward.MyScoreValue = pos.Score;
							if (tierScore != 0) {
								reward.ProgressValue = (float)pos.Score / (float)tierScore;
							}
						}

						if (reward.Max == pos.Position) {
							tierScore = reward.RequiredAmountValue = pos.Score;
						}

						if (reward.Min == pos.Position) {
							_grid.AddGridItem(reward);
							_indexesOfTierSlots.Add(position);
							position++;
						}
					}
				}
				
				_grid.AddGridItem(pos);

				if (ladder[i].PlayerId == GameMaster.Hero.ID) {
					// Scroll fraction of the player's row, e.g. row 5 of 11 items gives 0.5; a
					// one-entry ladder gives 0.
					rankingProgress = arLength > 1 ? (float) position / (arLength - 1) : 0f;
					_currentRankingProgress = rankingProgress;
				}

				position++;
			}

			// When slots already exist, the grid only refreshes them and the method ends here.
			// Otherwise the positioner is reset and, on the first entry, the scroll is moved one
			// frame later.
			if (_grid.CreatedBehavioursCount > 0) {
				_grid.RefreshCurrent(false);
				return;
			} else {
				_grid.ResetPositioner();
				if (firstEnter) {
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => {
						if (this == null || _rankingScroll == null) {
							return;
						}
						// verticalNormalizedPosition is 1 at the top of a ScrollRect, so a row
						// fraction counted from the top is turned into 1 minus that fraction.
						_rankingScroll.verticalNormalizedPosition = 1f - rankingProgress;
					}, this, Job.ExecuteType.Update));	
				}
			}

			SetupTopBar();
		}

		private void SetupTopBar() {
			if (_rankingSource == null) {
				return;
			}
			_progressInfo.Setup(_rankingSource.GetRanking(), _rankingSource.RankingRewardsTiers);
		}

		/// <summary>
		/// Scrolls back to the player's row saved by the last SetupRanked and refreshes the visible
		/// slots.
		/// </summary>
		public void ReturnToPlayerPosition() {
			if (this == null || _rankingScroll == null) {
				return;
			}
			
			_rankingScroll.verticalNormalizedPosition = 1f - _currentRankingProgress;
			_grid.RefreshCurrent(false);
		}

		protected override void CustomOnDisable() {
			_selectedType = null;
			
			base.CustomOnDisable();
		}

		public void ShowRewards() {
			PopupManager.Instance.ShowPopup(PopupType.ChampionshipsRewards, new QLChampionshipsRankingRewardsPopupBehaviour.Config {
				QuestsGroup = _rankingSource,
			}, null);
		}
	}
}
