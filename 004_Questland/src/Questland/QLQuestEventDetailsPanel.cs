/*
 * Shows the details of one mini event: a scrollable list of its quests, a top quest slot whose
 * selected milestone reward drives the requirement and reward area, an optional ranking bar and a
 * claim button. OnEnable reads the event from the static QLQuestEventSlot.CurrentMiniEvent and
 * builds everything through Setup. Picking a reward in the top slot calls ShowRequirements, which
 * stores the chosen tier that ClaimReward later sends to the server. Inventory changes and claim
 * responses rebuild the view from the same _miniEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Questland
{
	public class QLQuestEventDetailsPanel : GenericPanel
	{
		#region Inspector Values
		[SerializeField]
		private Transform           _questSlotParent;
		[SerializeField]
		private QLQuestEventSlot    _questSlotPrefab;
		[SerializeField]
		private TextMeshProUGUI     _nextRewardRequiremenet;
		[SerializeField]
		private TextMeshProUGUI     _nextRewardPoints;

		[SerializeField]
		private ScrollRectEx            _questsDetailsScroll;
		[SerializeField]
		private QLLoopGrid  _questsDetailsGrid;
		[SerializeField]
		private QLQuestEventDetailsSlot _detailsSlotPrefab;
		[SerializeField]
		private Transform[]    _rewardsParents;
		[SerializeField]
		private QLButtonLoader _claimButton;

		[SerializeField]
		private GameObject _foregroundInactive;

		[SerializeField]
		private QuestEventRankingBar _rankingBar;

		#endregion Inspector Values

		#region Private Members

		/// <summary>
		/// Set in OnEnable; most methods dereference it without a null check, so they rely on
		/// OnEnable having run first.
		/// </summary>
		private MiniEvent             _miniEvent;
		private QLQuestEventSlot      _spawnedQuestSlot;
		/// <summary>
		/// Lazily sized to _rewardsParents, one reusable icon per reward position, filled in by
		/// ShowRequirements.
		/// </summary>
		private QLItemIcon[]          _spawnedRewardsIcons;
		/// <summary>
		/// Last tier accepted by ShowRequirements; stays at its previous value when a lookup fails,
		/// and ClaimReward claims whatever it holds.
		/// </summary>
		private MiniEventMilestoneTier _currentMilestoneTier;
		private int                    _currentRewardIndex;

		/// <summary>
		/// Blocks repeated claims while a claim request is pending; cleared only in the response
		/// callback.
		/// </summary>
		private bool _requestSent = false;

		#endregion Private Members

		#region Overrides
		protected override void Awake()
		{
			// The top slot is created once per panel instance and is reused by every Setup.
			_spawnedQuestSlot = Instantiate(_questSlotPrefab, _questSlotParent, false);
			((RectTransform) _spawnedQuestSlot.transform).anchoredPosition = Vector2.zero;

			_spawnedQuestSlot.OnSelectedRewardChanged += SpawnedQuestSlotOnOnSelectedRewardChanged;

			ListenToEvents(GameEventType.HeroInventoryChanged);

			base.Awake();
		}

		protected void Update()
		{
			if(!_foregroundInactive.gameObject.activeSelf && _miniEvent != null && !_miniEvent.IsActive)
			{
				_foregroundInactive.ChangeActive(true);
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch(gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
				{
					// Deferred by one frame; the checks inside cover the panel or slot being
					// destroyed meanwhile, and Setup only runs when the slot reports that it
					// actually refreshed.
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
					{
						if(this != null && _spawnedQuestSlot!=null && _spawnedQuestSlot.RefreshIfNeeded())
						{
							Setup();
						}
					}, this));
					break;
				}
			}
			base.OnGameEvent(gameEvent);
		}

		private void SpawnedQuestSlotOnOnSelectedRewardChanged(object sender, SelectedRewardChangedEventArgs selectedRewardChangedEventArgs)
		{
			ShowRequirements(selectedRewardChangedEventArgs.Index);
			_currentRewardIndex = selectedRewardChangedEventArgs.Index;
		}

		#endregion Overrides

		#region Buttons
		public void ClaimReward()
		{
			if(_requestSent || _miniEvent == null || _currentMilestoneTier == null)
			{
				return;
			}

			HeroMiniEvent heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			if(heroMiniEvent == null)
			{
				return;
			}

			// The milestone is claimed locally before the request is sent, without waiting for the
			// server.
			MiniEventMilestone milestone = new MiniEventMilestone(_currentMilestoneTier, heroMiniEvent);
			milestone.Claim(_currentMilestoneTier.Index);
			_requestSent = true;
			// The request carries the index plus one, so tier index 0 is sent as 1.
			GameMaster.Network.SendRequest(new CollectMiniEventMilestoneRequest(milestone.Index+1, milestone.ID), delegate(CollectMiniEventMilestoneRequest fourthRequest)
			{
				// Unity's overloaded null check: it skips the update if the panel was destroyed
				// before the response arrived.
				if(this != null)
				{
					_requestSent = false;
					_spawnedQuestSlot.SetRewardAsClaimed(_currentRewardIndex);
					Refresh();
				}
			});
		}

		private void Refresh()
		{
			ShowRequirements(_currentRewardIndex);
			SetupTopSlot();
		}
		#endregion Buttons

		#region Events

		protected override void OnEnable()
		{
			// The grid needs both delegates before AddGridItems in SetContent, so they are
			// assigned before Setup.
			_questsDetailsGrid.OnGridItemCreateExpandedDelegate = CreateSlot;
			_questsDetailsGrid.OnUpdateGridItemDelegate = SetComponent;
			_miniEvent = QLQuestEventSlot.CurrentMiniEvent;
			Setup();
			base.OnEnable();
		}

		#endregion Events

		private void Setup()
		{
			SetContent();
			RefreshBadge();
		}

		private void RefreshBadge()
		{
			GameplaySettings.SeenQuestEvents.ModifyInPlace(x => x.Add(_miniEvent.ID));
			GameMaster.Events.Rise(GameEventType.QuestEventSeen);
		}

		private void SetupTopSlot()
		{
			_spawnedQuestSlot.Setup(_miniEvent, true);
		}

		private void SetContent()
		{
			// Sorting on a bool puts false before true, so quests whose completion count has
			// reached a positive limit go last. For example, limit 3 with 3 completions gives
			// true. OrderBy is stable, so the original order holds within each group.
			IOrderedEnumerable<EventQuest> quests = _miniEvent.GetEventQuests()
				.OrderBy(x => x.HeroMiniEvent != null && x.HeroMiniEventQuest != null && x.Quest.QuestLimit > 0 && !(x.Quest.QuestLimit > x.HeroMiniEventQuest.CompletedTimes));
			_questsDetailsGrid.AddGridItems(quests, true);
			// A value of 1 scrolls the list back to the top.
			_questsDetailsScroll.verticalNormalizedPosition = 1;

			SetupTopSlot();

			// The foreground is switched on whenever the event is not active; Update turns it on
			// if the event ends while the panel is open.
			_foregroundInactive.SetActive(!_miniEvent.IsActive);
			_rankingBar.gameObject.SetActive(_miniEvent.HasHeroRanking);
			if(_miniEvent.HasHeroRanking)
			{
				_rankingBar.Setup(_miniEvent);
			}
		}

		private void ShowRequirements(int milestoneIndex)
		{
			if(_spawnedRewardsIcons==null)
			{
				_spawnedRewardsIcons = new QLItemIcon[_rewardsParents.Length];
			}

			List<MiniEventMilestoneTier> milestoneTiers = _miniEvent.GetMilestones();
			if(milestoneTiers == null)
			{
				_nextRewardRequiremenet.text = "-";
				GLog.Warning("Quest event Milestones are null");
				return;
			}
			// An out-of-range index only logs a warning and leaves the previous tier and icons on
			// screen.
			if(milestoneIndex < 0 || milestoneIndex >= milestoneTiers.Count)
			{
				GLog.Warning("Could not show requirements for milestone", "index: "+milestoneIndex);
				return;
			}
			_currentMilestoneTier = milestoneTiers[milestoneIndex];

			HeroMiniEvent heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			// heroMiniEvent may be null here and is passed to the tier as is.
			_claimButton.IsEnabled = _currentMilestoneTier.CanBeClaimed(heroMiniEvent);
			_claimButton.UpdateContent(_currentMilestoneTier.IsClaimed(heroMiniEvent) ? Lexicon.GetByTextTag("T_CLAIMED") : Lexicon.GetByTextTag("B_CLAIM"));
			// Assumes each tier has at least one required item; First() throws on an empty list.
			// The first item's count is shown as the points target.
			_nextRewardPoints.text = _currentMilestoneTier.RequireItems.First().Count.ToString();
			List<MiniEventMilestoneTier.Item> rewards = _currentMilestoneTier.Rewards;
			for(int i = 0; i < rewards.Count; i++)
			{
				// Rewards beyond the number of reward parents are not shown.
				if(_rewardsParents.Length <= i)
				{
					break;
				}
				QLItemIcon itemIcon = _spawnedRewardsIcons[i];
				MiniEventMilestoneTier.Item reward = rewards[i];
				// A missing reward or an ItemId of 0 hides that position instead of showing an
				// empty icon.
				if(reward == null || reward.ItemId == default(uint))
				{
					if(itemIcon!=null)
					{
						itemIcon.gameObject.SetActive(false);
					}
					continue;
				}

				Transform rewardsParent = _rewardsParents[i];
				if(itemIcon == null)
				{
					itemIcon = ResourceLoader.CreateIcon(rewardsParent);
					_spawnedRewardsIcons[i] = itemIcon;
				}
				itemIcon.gameObject.SetActive(true);

				GearItem item = GearItem.CreateItem(reward.ItemId, reward.Count);
				itemIcon.Set(new QLItemIcon.Config
				{
					Item = item,
					OnItemSelected = x => { GearItem.OnRewardTap(item, reward.Count); },
					IconSize = 50
				});
			}

			// Hides icons left over from a tier with more rewards. For example, with 4 parents and
			// 2 rewards, positions 2 and 3 are deactivated.
			for(int i = rewards.Count; i < _spawnedRewardsIcons.Length; i++)
			{
				QLItemIcon itemIcon = _spawnedRewardsIcons[i];
				if(itemIcon != null)
				{
					itemIcon.gameObject.SetActive(false);
				}
			}
		}

		private MonoBehaviour CreateSlot(Transform parent)
		{
			GameObject   slot           = Instantiate(_detailsSlotPrefab.gameObject, parent, false);
			// Puts the new slot on this panel's layer.
			ResourceLoader.SetLayer(slot.transform, gameObject.layer);
			return slot.GetComponent<QLQuestEventDetailsSlot>();
		}

		private void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			EventQuest              miniEventQuest = itemObject as EventQuest;
			QLQuestEventDetailsSlot questBehaviour = slot as QLQuestEventDetailsSlot;
			if(questBehaviour == null)
			{
				Log.Message(MessageType.Warning, "event quest slot behaviour is null");
				return;
			}

			// Items that are not EventQuest leave the slot as it was.
			if(miniEventQuest != null)
			{
				questBehaviour.Setup(miniEventQuest);
			}
		}

		public void Close()
		{
			GameMaster.Switcher.GoToPlace(Place.QuestEvents, Tornelia.Questland.Battle.BattleLocationType.Unknown);
		}

		public void OpenRanking()
		{
			// Writes back to the same static that OnEnable reads.
			QLQuestEventSlot.CurrentMiniEvent = _miniEvent;
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.QuestEventRanking, () => {});
		}
	}
}
