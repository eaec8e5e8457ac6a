/*
 * Displays one mini event as a slot: its name, score, countdown, background art, a milestones
 * badge and a row of reward icons placed along a progress bar in proportion to each milestone's
 * required count. Setup fills everything from a MiniEvent. RefreshIfNeeded re-runs Setup when the
 * hero's score changes, and closing the milestones popup re-runs it too. Update redraws the timer
 * through UpdateData whenever the whole-second countdown changes. Reward icons are pooled in
 * _rewards and reused across Setup calls, with surplus ones deactivated. Selecting or claiming a
 * reward only has an effect when the slot sits on the details panel, and selection changes are
 * reported through OnSelectedRewardChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Questland
{
	public class QLQuestEventSlot : MonoBehaviour
	{
		#region PUBLIC
		//Statics
		public static MiniEvent CurrentMiniEvent;
		
		//Inlines
		public event EventHandler<SelectedRewardChangedEventArgs> OnSelectedRewardChanged = (s, a) => { };
		#endregion

		//Fields
		[SerializeField]
		TMPro.TextMeshProUGUI _labelName;
		[SerializeField]
		TMPro.TextMeshProUGUI _labelTimeToEnd;
		[SerializeField]
		TMPro.TextMeshProUGUI _labelPoints;
		[SerializeField]
		TMPro.TextMeshProUGUI _labelClaimDue;
		[SerializeField]
		QLButtonLoader _enterButton;
		[SerializeField]
		QLProgressBar _progressBar;
		[SerializeField]
		Transform _milestonesBadgeParent;
		[SerializeField]
		Color _timerNormalColor;
		[SerializeField]
		Color _timerEndsColor;
		[SerializeField]
		QLEventQuestRewardBehaviour _rewardTemplate;
		[SerializeField]
		RectTransform _rewardsTransform;
		[SerializeField]
		RawImage _backgroundImage;
		[SerializeField]
		Color _eventEndedBackgroundColor;
		[SerializeField]
		Image _progressBarForeground;
		[SerializeField]
		Color _normalProgressColor;
		[SerializeField]
		Color _eventEndedProgressColor;
		[SerializeField] int _rewardsPadding;
		[SerializeField] int _rewardsOffsetLeft;
		MiniEvent _miniEvent;
		QLBadge _milestonesBadge;
		/// <summary>
		/// Last whole-second countdown drawn; Update compares the live value against it to decide
		/// whether to redraw.
		/// </summary>
		int _secondsTillEnd;
		readonly List<QLEventQuestRewardBehaviour> _rewards = new List<QLEventQuestRewardBehaviour>();
		/// <summary>
		/// Graphics ID of the texture now shown; 0 means none.
		/// </summary>
		int _loadedBackgroundEventID;
		/// <summary>
		/// Graphics ID of the request in flight, 0 when idle; a finished load is applied only if it
		/// still matches.
		/// </summary>
		int _currentlyLoadingImage;
		int _selectedRewardIndex;
		bool _isOnDetailsPanel;
		/// <summary>
		/// Score seen by the last Setup; RefreshIfNeeded compares the hero's current score against
		/// it.
		/// </summary>
		long _lastScore;

		#region LifeMonos
		void Awake()
		{
			// The template stays hidden so that only its instantiated copies appear in the row.
			_rewardTemplate.gameObject.SetActive(false);
		}

		/// <summary>
		/// Accepts a null event: the score shows 0, the name is empty, the reward row and
		/// background load are skipped, and UpdateData returns early.
		/// </summary>
		public void Setup(MiniEvent miniEvent, bool isOnDetailsPanel)
		{
			_isOnDetailsPanel = isOnDetailsPanel;
			var heroMiniEvent = miniEvent?.GetHeroMiniEvent();
			var milestones = miniEvent?.GetMilestones();
			var score = heroMiniEvent?.Score ?? 0;
			_lastScore = score;
			_labelPoints.text = score.ToString();
			_miniEvent = miniEvent;
			_labelName.text = miniEvent?.Name ?? string.Empty;
			_enterButton.UpdateContent(isOnDetailsPanel ? Lexicon.GetByTextTag("B_MILESTONES") : Lexicon.GetByTextTag("B_ENTER"));

			// The previous badge is destroyed first so that repeated Setup calls do not stack
			// badges.
			if (_milestonesBadge != null) 
				Destroy(_milestonesBadge.gameObject);

			var configMilestones = new QLBadge.Config
			{
				Parent = _milestonesBadgeParent,
				Events = new HashSet<GameEventType>
				{ 
					GameEventType.HeroStatsChanged,
					GameEventType.HeroInventoryChanged,
					GameEventType.QuestEventSeen
				},
				DoneDelegate = () => BadgeActions.QuestEventDoneDelegate(miniEvent)
			};
			// The exclamation delegate is attached only in list mode, not on the details panel.
			if(!isOnDetailsPanel)
			{
				configMilestones.ExclemationDelegate = () => BadgeActions.QuestEventsExclamationDelegate(miniEvent);
			}
			_milestonesBadge = QLBadge.CreateBadge(configMilestones);

			//Rewards
			if (milestones != null)
			{
				// The largest required count of each milestone's first required item marks the far
				// end of the bar; icon positions and bar fill are scaled against it.
				var lastMilestone = milestones.Max(x => x.RequireItems.First().Count);
				// Reward i receives i times this value, so with 4 milestones the icons get 0, 0.5,
				// 1 and 1.5.
				var milestonesIntervalLength = 2 / (float)milestones.Count;
				for (int i = 0; i < milestones.Count; i++)
				{
					// The pool only grows, and only when this event has more milestones than there
					// are existing instances.
					if (i >= _rewards.Count)
					{
						_rewards.Add(Instantiate(_rewardTemplate, Vector3.zero, Quaternion.identity, _rewardsTransform));
					}

					var milestone = milestones[i];
					var reward = _rewards[i];
					
					reward.Setup(milestone.Rewards[0].ItemId, milestone.IsClaimed(heroMiniEvent), milestone.CanBeClaimed(heroMiniEvent), milestonesIntervalLength * i);
					reward.MilestonesTarget = milestone.RequireItems.First().Count;
					reward.gameObject.Activate();
					// The index is copied into a local so that each handler captures its own value
					// rather than the shared loop variable.
					var milestoneId = i;
					reward.OnRewardSelected += (sender, args) => ChangeSelectedReward(milestoneId);
				}
				SetProperRewardsPositions(_rewards.Take(milestones.Count).ToArray(), lastMilestone);

				// Icons beyond this event's milestone count are hidden but kept for reuse by later
				// calls.
				for (int i = milestones.Count; i < _rewards.Count; i++)
				{
					if (i < _rewards.Count)
					{
						_rewards[i].gameObject.Deactivate();
					}
				}
				// The default selection runs one frame later; the null check skips it if the slot
				// was destroyed in the meantime.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					if (this == null)
					{
						return;
					}
					// Selects the first unclaimed milestone, or 0 when there is no hero data or
					// every milestone is claimed.
					var selectedMilestone = 0;
					if (heroMiniEvent != null) 
						selectedMilestone = GetLastMilestoneToClaim(heroMiniEvent, milestones);

					ChangeSelectedReward(selectedMilestone);
				}, this));
			}

			//Others
			LoadBackground(miniEvent);
			UpdateData();
		}

		/// <summary>
		/// Returns the first milestone that is neither claimable nor claimed, or 0 if there is
		/// none.
		/// </summary>
		int GetNextMilestoneToReach(HeroMiniEvent heroMiniEvent, List<MiniEventMilestoneTier> milestones)
		{
			for (int i = 0; i < milestones.Count; i++)
			{
				var milestone = milestones[i];
				if (!milestone.CanBeClaimed(heroMiniEvent) && !milestone.IsClaimed(heroMiniEvent))
				{
					return i;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Returns the index of the first milestone not yet claimed, falling back to 0 when all are
		/// claimed.
		/// </summary>
		int GetLastMilestoneToClaim(HeroMiniEvent heroMiniEvent, List<MiniEventMilestoneTier> milestones)
		{
			for (int i = 0; i < milestones.Count; i++)
			{
				var milestone = milestones[i];
				if (!milestone.IsClaimed(heroMiniEvent))
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns true only when Setup was re-run because the score changed; a missing event,
		/// missing hero data or an unchanged score return false without touching the UI.
		/// </summary>
		public bool RefreshIfNeeded()
		{
			if (_miniEvent == null) 
				return false;
			var heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			if (heroMiniEvent == null)
				return false;
			long newScore = heroMiniEvent.Score;
			if (_lastScore == newScore)
				return false;
			Setup(_miniEvent, _isOnDetailsPanel);
			return true;
		}
		
		/// <summary>
		/// Positions and bar fill are applied only when layout succeeds; at zero width the icons
		/// keep their old positions and the bar is left as it was.
		/// </summary>
		void SetProperRewardsPositions(QLEventQuestRewardBehaviour[] rewards, int lastMilestone)
		{
			if (!CalculateRewardsPositions(rewards, lastMilestone))
				return;

			for (int i = 0; i < rewards.Length; i++)
			{
				var reward = rewards[i];
				RectTransform rt = (RectTransform)reward.gameObject.transform;
				rt.anchoredPosition = new Vector2(reward.PosX, 4.1f);
			}
			SetProgressBarValue(rewards, lastMilestone);
		}

		/// <summary>
		/// Maps the score onto the icons' x positions by interpolating between the previous icon
		/// and the first icon whose target exceeds the score. Example: targets 100 at x 50 and 300
		/// at x 250, bar width 500, score 200: factor (200-100)/200 = 0.5, location 50+100 = 150,
		/// value 0.3.
		/// </summary>
		void SetProgressBarValue(QLEventQuestRewardBehaviour[] rewards, int lastMilestone)
		{
			float value;
			var heroMiniEvent = _miniEvent?.GetHeroMiniEvent();
			// The score is truncated to int for the comparisons against the integer targets.
			var score = heroMiniEvent == null ? 0 : (int) heroMiniEvent.Score;

			if (score == 0)
				value = 0;
			else if (score >= lastMilestone)
				value = 1;
			else
			{
				// Get next reward
				int secondRewardIndex = 0;
				QLEventQuestRewardBehaviour secondReward = null;
				for (var i = 0; i < rewards.Length; i++)
				{
					var reward = rewards[i];
					if (reward.MilestonesTarget > score)
					{
						secondRewardIndex = i;
						secondReward = reward;
						break;
					}
				}
				// Falls back to the last icon if no target exceeds the score; a null result is
				// only possible with an empty array.
				if (secondReward == null)
				{
					secondReward = rewards.LastOrDefault();
					if (secondReward == null)
					{
						GLog.Warning("Could not get new reward for Quest Event progress bar");
						return;
					}
				}

				// Get previous reward, first reward default
				int firstItemMilestonesTarget = 0;
				float firstItemPosX = 0; // Must lie on border of progress bar
				// When the next icon is the first one, interpolation starts from target 0 at x 0.
				if (secondRewardIndex > 0)
				{
					firstItemMilestonesTarget = rewards[secondRewardIndex - 1].MilestonesTarget;
					firstItemPosX = rewards[secondRewardIndex - 1].PosX;
				}

				float unfilledFactor = Mathf.Clamp01((score - firstItemMilestonesTarget) / (float) (secondReward.MilestonesTarget - firstItemMilestonesTarget));

				float secondItemPosX = secondReward.PosX;
				float deltaItemPosX = secondItemPosX - firstItemPosX;
				float deltaLocalPosX = deltaItemPosX * unfilledFactor;
				float finalLocation = firstItemPosX + deltaLocalPosX; 
				float progressBarLength = _rewardsTransform.rect.width; // rewards progress bar is same size
				value = finalLocation / progressBarLength; // progress bar value
			}

			_progressBar.Value = value;
		}
		
		/// <summary>
		/// Runs in three passes. The first pass places each icon at width times target over
		/// lastMilestone (width 400, last 200, target 50 gives 100). The forward pass pins the
		/// first icon at _rewardsOffsetLeft and pushes later ones right until each gap is at least
		/// _rewardsPadding. The backward pass clamps the last icon to the width and pulls earlier
		/// ones left to restore the padding.
		/// </summary>
		bool CalculateRewardsPositions (QLEventQuestRewardBehaviour[] icons, int lastMilestone)
		{
			float length = _rewardsTransform.rect.width;
			// A row with no width cannot be laid out, so the caller is told to skip positioning.
			if (length <= 0)
				return false;
			for (var i = 0; i < icons.Length; i++)
			{
				var item = icons[i];

				float milestonesMultiplier = (float)item.MilestonesTarget / lastMilestone;
				item.PosX = length * milestonesMultiplier;
			}

			//Moving forward
			LogDebug("Moving forward");
			QLEventQuestRewardBehaviour prevItem = null;
			for (int i = 0; i < icons.Length; i++)
			{
				var item = icons[i];
				if (prevItem != null)
				{
					var delta = item.PosX - prevItem.PosX;
					LogDebug("DELTA: " + delta);
					if (delta < _rewardsPadding)
					{
						// Example with padding 40 and delta 25: deltaAmount is -15, so the icon
						// moves right 15 and the gap becomes exactly 40.
						var deltaAmount = delta - _rewardsPadding;
						LogDebug("Too tight! Moving by: " + deltaAmount);
						item.PosX += -deltaAmount;
					}
				}
				else
				{
					item.PosX = _rewardsOffsetLeft;
				}
				prevItem = item;
			}

			//Moving back
			LogDebug("Moving back");
			bool tooTightOnRightSide = false;
			prevItem = null;
			for (int i = icons.Length - 1; i >= 0; i--)
			{
				var item = icons[i];
				if (prevItem != null)
				{
					var delta = item.PosX - prevItem.PosX;
					LogDebug("DELTA: " + delta);
					// Going right to left, delta is negative, so -delta is the gap. Example: gap
					// 30 with padding 40 gives delta -30 and deltaAmount 10, moving the icon left
					// 10.
					if (-delta < _rewardsPadding)
					{
						var deltaAmount = delta + _rewardsPadding;
						LogDebug("Too tight! Moving by: " + deltaAmount);
						item.PosX += -deltaAmount;
						// An icon pushed past the left edge is pinned at 0 and the remaining
						// overlap is accepted; the flag triggers the warning after the loop.
						if (item.PosX < 0)
						{
							tooTightOnRightSide = true;
							LogDebug("Off the scale! by: " + item.PosX);
							item.PosX = 0;
						}
					}
				}
				else if (item.PosX > length)
				{
					item.PosX = length;
				}
				prevItem = item;
			}
			
			if (tooTightOnRightSide)
			{
				GLog.Warning("Could not fit all the rewards in Quest Event Slot!", "Event id: ", _miniEvent.ID);
			}
			return true;
		}

		void LogDebug(string text)
		{
		}
		#endregion

		/// <summary>
		/// Has no effect off the details panel. The old icon is deselected and the new one selected
		/// only when the index is within the pool, but the index is stored and the event is raised
		/// either way.
		/// </summary>
		public void ChangeSelectedReward(int newRewardId)
		{
			if (!_isOnDetailsPanel) 
				return;

			if (_rewards.Count > _selectedRewardIndex)
			{
				_rewards[_selectedRewardIndex].OnDeselected();
			}

			_selectedRewardIndex = newRewardId;

			if (_rewards.Count > _selectedRewardIndex)
			{
				_rewards[_selectedRewardIndex].OnSelected();
			}
			OnSelectedRewardChanged(this, new SelectedRewardChangedEventArgs(newRewardId));
		}

		public void SetRewardAsClaimed(int rewardId)
		{
			if (!_isOnDetailsPanel)
				return;

			// Out-of-range indices are ignored.
			if (_rewards.Count <= rewardId || rewardId < 0)
				return;
			_rewards[rewardId].Claim();
		}

		/// <summary>
		/// Skips the load for a null event, graphics ID 0, or an ID that is already shown or
		/// already loading. The callback always calls onFinish, including when the slot was
		/// destroyed. The texture is applied only if this ID is still the one awaited, so a newer
		/// request wins over an older one.
		/// </summary>
		void LoadBackground(MiniEvent miniEvent)
		{
			var graphicsID = miniEvent?.BackgroundGraphicsID ?? 0;
			if (miniEvent == null || 
			    _loadedBackgroundEventID == graphicsID ||
			    _currentlyLoadingImage == graphicsID || 
			    graphicsID == 0)
			{
				return;
			}

			_currentlyLoadingImage = graphicsID;
			GameMaster.Resources.GetAssetBundle(graphicsID, (resource, onFinish) =>
			{
				if (this == null || this.Destroyed())
				{
					onFinish();
					return;
				}
				if (resource != null && _currentlyLoadingImage == graphicsID && resource.Texture != null)
				{
					_loadedBackgroundEventID = graphicsID;
					_currentlyLoadingImage = 0;
					_backgroundImage.texture = resource.Texture;
					_backgroundImage.SetNativeSize();
				}
				onFinish();
			});
		}

		public void RefreshBadge()
		{
			if (_milestonesBadge != null && _miniEvent != null)
				_milestonesBadge.Refresh();
			return;
		}

		/// <summary>
		/// Polls every frame, but redraws only when the whole-second countdown changes.
		/// </summary>
		public void Update()
		{
			if (_miniEvent == null)
			{
				return;
			}
			var secondsTillEnd = (int) _miniEvent.SecondsTillEnd;
			if (_secondsTillEnd != secondsTillEnd)
			{
				UpdateData();
			}
		}

		void UpdateData()
		{
			if (_miniEvent == null)
				return;
			
			_secondsTillEnd = (int) _miniEvent.SecondsTillEnd;


			var totalLength = (int) (_miniEvent.EndTimestamp - _miniEvent.StartTimestamp);
			// The warning window is 1/24 of the event's length; a 48-hour event switches to
			// _timerEndsColor in its last 2 hours.
			var showWarningTimeThreshold = totalLength / 24;

			var timerColor = !_miniEvent.HasEnded && _secondsTillEnd <= showWarningTimeThreshold ? _timerEndsColor : _timerNormalColor;
			
			// Stays 0 while the event runs; once the end has passed, it holds the remaining
			// display time.
			var secondsTillDisplayToEnd = 0;
			if (_secondsTillEnd < 0)
			{
				secondsTillDisplayToEnd = (int) _miniEvent.SecondsTillDisplayToEnds;
			}

			_labelTimeToEnd.color = timerColor;
			// A negative value means the display window has closed too. With the details panel
			// open, the screen returns to quests, closes popups and shows an alert; otherwise
			// QuestEventEnded is raised, which QLQuestPageEvent uses to rebuild its list.
			if (secondsTillDisplayToEnd < 0)
			{
				if (GameMaster.Switcher.GetCurrentPanel() != null && (GameMaster.Switcher.GetCurrentPanel() is QLQuestEventDetailsPanel))
				{
					GameMaster.Switcher.ShowQuestsScreen();
					PopupManager.Instance.CloseAllPopups();
					AlertManager.Instance.ShowAlert("I_QUEST_EVENT_CLAIM_ENDED");
				}
				else
				{
					GameMaster.Events.Rise(GameEventType.QuestEventEnded);
				}
			}
			else if (_miniEvent.HasEnded)
			{
				_labelTimeToEnd.text = Lexicon.GetByTextTag("I_QUEST_EVENT_ENDED");
				_labelTimeToEnd.color = _timerEndsColor;
				_labelClaimDue.gameObject.SetActive(true);
				_labelClaimDue.text = Lexicon.GetByTextTag("I_QUEST_EVENT_CLAIM_DUE", QLTextIconGetter.GetIconString(QLTextIconType.Timer, timerColor), StringFormatter.TimeWithSymbols(secondsTillDisplayToEnd));
				
				_backgroundImage.color = _eventEndedBackgroundColor;
				_progressBarForeground.color = _eventEndedProgressColor;
			}
			else
			{
				_labelTimeToEnd.text = Lexicon.GetByTextTag("I_QUEST_EVENT_ENDS_TIMER", QLTextIconGetter.GetIconString(QLTextIconType.Timer, timerColor), StringFormatter.TimeWithSymbols(_secondsTillEnd));
				_backgroundImage.color = Color.white;
				_progressBarForeground.color = _normalProgressColor;
				_labelClaimDue.gameObject.SetActive(false);
			}
		}


		/// <summary>
		/// On the details panel this opens the milestones popup and re-runs Setup when it closes,
		/// unless the slot is gone. In list mode it stores the event in CurrentMiniEvent and
		/// switches to the details screen.
		/// </summary>
		public void ShowQuestDetails()
		{
			if (_isOnDetailsPanel)
			{
				PopupManager.Instance.ShowPopup(PopupType.MiniEventMilestones, _miniEvent, null,
				() =>
				{
					if (this != null)
					{
						Setup(_miniEvent, _isOnDetailsPanel);
					}
				});
			}
			else
			{
				CurrentMiniEvent = _miniEvent;
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.QuestEventDetails);
			}
		}
	}


	/// <summary>
	/// Carries the index of the newly selected reward.
	/// </summary>
	public class SelectedRewardChangedEventArgs : EventArgs
	{
		public SelectedRewardChangedEventArgs(int index)
		{
			Index = index;
		}

		public int Index { get; private set; }
	}
}
