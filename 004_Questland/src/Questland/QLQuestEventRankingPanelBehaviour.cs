/*
 * Panel for a quest event that shows the tier rewards and the player ladder in two snapping tabs,
 * Tiers and Players. On enable it requests the ranking for the hero's league. A coroutine then
 * loads the banner texture and all tier and chest sprites, builds a TiersSettings instance from
 * the event rewards, fills the ladder grid with tier header rows placed before the players who
 * start each tier, fills the tier slot list and wires the tab buttons. Update polls
 * MiniEventRankings for the reload timer and starts refreshes; the OnRankingRefreshed callback
 * fetches the ranking again and rebuilds both lists. _isLoading holds back refreshes until the
 * first load is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLQuestEventRankingPanelBehaviour : GenericPanel
	{
		/// <summary>
		/// Key of the single TierRankingsSetup made in CreateSettings and looked up in
		/// SetComponent; it is static, so all instances share it.
		/// </summary>
		private static string SelectedType = "quest_event_ranking";

		/// <summary>
		/// Grid indices that hold tier header rows rather than players; rebuilt by SetupRanking and
		/// read by SetComponent to pick the row type.
		/// </summary>
		private readonly HashSet<int> _indexesOfTierSlots = new HashSet<int>();

		/// <summary>
		/// Tier slot instances keyed by their place in the tier list, created on demand by GetSlot
		/// and reused across refreshes.
		/// </summary>
		private readonly Dictionary<int, QLTierRankingSlotBehaviour> _tierSlots = new Dictionary<int, QLTierRankingSlotBehaviour>();

		[SerializeField]
		private ScrollRectSnap _tabsSnap = null;

		[SerializeField]
		private TextMeshProUGUI _timerLabel = null;

		[SerializeField]
		private RawImage _topBanner = null;

		[SerializeField]
		private TextMeshProUGUI _questName = null;

		[Header("Tiers Tab")]
		[SerializeField]
		private ScrollRectEx _tiersScroll = null;

		[SerializeField]
		private RectTransform _tierSlotsParent = null;

		[SerializeField]
		private QLTierRankingSlotBehaviour _tierRankingSlot = null;

		[Header("Ranking")]
		[SerializeField]
		private ScrollRectEx _rankingScroll = null;

		[SerializeField]
		private TierRankingPositionSlotBehaviour _rankPositionPrefab = null;

		[SerializeField]
		private QLLoopGrid _grid = null;

		[Header("Refreshing")]
		[SerializeField]
		private SwitchBehaviour _isRefreshing = null;

		[Header("Scren Tabs")]
		[SerializeField]
		private List<TabSetup> _tabSetups = null;

		private MiniEvent _miniEvent;

		private TiersSettings _settings;

		private MiniEventRankings _miniEventRankings;

		/// <summary>
		/// Sprites by graphics ID, filled by LoadSprite and read by CreateSettings; an ID missing
		/// here leaves that sprite null.
		/// </summary>
		private Dictionary<int, Sprite> _loadedSprites = new Dictionary<int, Sprite>();

		/// <summary>
		/// True from Awake or OnEnable until COR_ContinueLoading ends; while it is set,
		/// RefreshRanking only marks the ranking as refreshed.
		/// </summary>
		private bool _isLoading;

		/// <summary>
		/// Last seconds value written to the timer label, so the text is rebuilt only when it
		/// changes.
		/// </summary>
		private int _lastSeconds;

		/// <summary>
		/// Static, so all instances share the selected tab; OnEnable resets it to Tiers.
		/// </summary>
		private static Tab SelectedTab;

		public enum Tab
		{
			Tiers,
			Players
		}

		[Serializable]
		private struct TabSetup
		{
			public Tab Type;

			public Button Button;

			public SwitchBehaviour IsActive;

			/// <summary>
			/// Snap index the tab's button centres the tab scroller on.
			/// </summary>
			public int IndexToCenterOn;
		}

		public override Rect BackButtonRect()
		{
			// Returns a rect at 100000,100000, far outside normal screen coordinates.
			return new Rect(100000f, 100000f, 10000f, 1000f);
		}

		protected override void Awake()
		{
			_miniEventRankings = Di.Resolve<MiniEventRankings>();
			// Added with += in Awake, which runs once per instance, so re-enabling the panel
			// doesn't add the handlers twice.
			_grid.OnGridItemCreateDelegate += CreateSlot;
			_grid.OnUpdateGridItemDelegate += SetComponent;
			_tabsSnap.OnDragEndIndexEvent += OnCentered;
			_isLoading = true;
			_isRefreshing.SetValue(true, animate: true);
			base.Awake();
		}

		private void OnCentered(int snapIndex)
		{
			// The snap index is cast straight to Tab, so the snapper's page order must match the
			// enum: 0 is Tiers, 1 is Players.
			SelectedTab = (Tab)snapIndex;
			UpdateTabs();
		}

		private void SetComponent(object item, MonoBehaviour behaviour, int slotindex)
		{
			TierRankingPositionSlotBehaviour tierRankingPositionSlotBehaviour = behaviour as TierRankingPositionSlotBehaviour;
			TiersSettings.TierRankingsSetup tierRankingsSetup = _settings.GetTierRankingSetup(SelectedType);
			// A grid index found in this set is a tier header holding a reward item; any other
			// index is a player entry.
			if (_indexesOfTierSlots.Contains(slotindex))
			{
				ISingleTier tier = item as ISingleTier;
				if (tierRankingPositionSlotBehaviour != null)
				{
					tierRankingPositionSlotBehaviour.SetTierSlot(tier, tierRankingsSetup);
				}
			}
			else
			{
				IPlayerRankingPosition position = item as IPlayerRankingPosition;
				if (tierRankingPositionSlotBehaviour != null)
				{
					tierRankingPositionSlotBehaviour.Set(position, tierRankingsSetup);
				}
			}
		}

		private MonoBehaviour CreateSlot()
		{
			return UnityEngine.Object.Instantiate(_rankPositionPrefab, _grid.transform, worldPositionStays: false);
		}

		protected override void OnEnable()
		{
			_isLoading = true;
			SelectedTab = Tab.Tiers;
			// Snaps back to Tiers while data loads; SetCorrectTab updates the tab highlights once
			// loading ends.
			_tabsSnap.Snap((int)Tab.Tiers, instant: false);
			// Assigned rather than added, so only this panel gets refresh callbacks while enabled;
			// OnDisable clears it.
			_miniEventRankings.OnRankingRefreshed = OnRankingRefreshed;
			SetupOnEnable();
			base.OnEnable();
		}

		private void SetupOnEnable()
		{
			// Read from a static on QLQuestEventSlot, so the current event must be set before the
			// panel is enabled.
			_miniEvent = QLQuestEventSlot.CurrentMiniEvent;
			_isRefreshing.SetValue(true, animate: true);
			HeroMiniEvent heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			// With no hero event or league 0, no request is sent and loading goes on with whatever
			// MiniEventRankings already holds.
			if (heroMiniEvent == null)
			{
				GLog.Warning("Hero mini event is null");
			}
			else if (heroMiniEvent.LeagueIndex == 0)
			{
				GLog.Warning("League index is 0");
			}
			else
			{
				GameMaster.Network.SendRequest(new GetMiniEventRankingRequest(heroMiniEvent.LeagueIndex, _miniEvent.ID), delegate
				{
					// The response can arrive after the panel is destroyed; this check stops
					// loading on a dead object.
					if (this != null && !UnityObjectExtensions.Destroyed(this))
					{
						ContinueLoading();
					}
				});
				return;
			}
			ContinueLoading();
		}

		private void ContinueLoading()
		{
			CoroutineRunner.Run(COR_ContinueLoading());
		}

		private IEnumerator COR_ContinueLoading()
		{
			// Background and sprites load side by side; the coroutine first waits for every
			// sprite, then waits frame by frame until the background callback sets this flag.
			bool isBackgroundLoadingFinished = false;
			LoadBackground(_miniEvent, delegate
			{
				isBackgroundLoadingFinished = true;
			});
			yield return COR_LoadAllGraphics();
			while (!isBackgroundLoadingFinished)
			{
				yield return null;
			}
			_questName.text = _miniEvent.Name;
			// Order matters: CreateSettings needs the sprites loaded above, and the grid callbacks
			// run by SetupRanking read _settings.
			CreateSettings();
			SetupRanking(firstEnter: true);
			RefreshSlots(firstEnter: true);
			SetCorrectTab();
			_isRefreshing.SetValue(false);
			// Clearing _isLoading last lets RefreshRanking start real refreshes from now on.
			_isLoading = false;
		}

		private void CreateSettings()
		{
			_settings = ScriptableObject.CreateInstance<TiersSettings>();
			_settings.TiersSetup = new List<TiersSettings.TierSetup>();
			List<MiniEventRewards> rewards = _miniEvent.GetRewards();
			for (int i = 0; i < rewards.Count; i++)
			{
				MiniEventRewards miniEventRewards = rewards[i];
				// TryGetValue gives null for sprites that didn't load, and those nulls go into the
				// tier setup.
				_loadedSprites.TryGetValue(miniEventRewards.ChestImageGraphicsId, out var chestSprite);
				_loadedSprites.TryGetValue(miniEventRewards.TierImageGraphicsId, out var cupSprite);
				string tierName = miniEventRewards.Name;
				if (string.IsNullOrEmpty(miniEventRewards.Name))
				{
					// Unnamed tiers get their position range as the label: Min 4 and Max 10 give
					// "4 - 10", Min 1 and Max 1 give "1".
					tierName = ((miniEventRewards.Min != miniEventRewards.Max) ? (miniEventRewards.Min + " - " + miniEventRewards.Max) : miniEventRewards.Min.ToString());
				}
				Sprite nextTierCupSprite = null;
				// NextTierCupSprite comes from the reward just before this one in the list; the
				// first reward gets null.
				if (i - 1 >= 0)
				{
					_loadedSprites.TryGetValue(rewards[i - 1].TierImageGraphicsId, out nextTierCupSprite);
				}
				_settings.TiersSetup.Add(new TiersSettings.TierSetup
				{
					TranslateName = false,
					TierNameTag = tierName,
					Index = i,
					ShowRankLabel = false,
					ChestSprite = chestSprite,
					CupSprite = cupSprite,
					NextTierCupSprite = nextTierCupSprite
				});
			}
			// A single rankings setup with no score item or sprite, keyed by SelectedType.
			_settings.TiersRankingsSetup = new List<TiersSettings.TierRankingsSetup>
			{
				new TiersSettings.TierRankingsSetup
				{
					RankingType = SelectedType,
					ScoreItemTemplateId = 0u,
					ScoreSprite = null
				}
			};
		}

		private IEnumerator COR_LoadAllGraphics()
		{
			// Without the rankings service no sprites are requested.
			if (_miniEventRankings == null)
			{
				yield break;
			}
			List<MiniEventRewards> rewards = _miniEvent.GetRewards();
			if (rewards == null)
			{
				GLog.Warning("Mini event rewards is null");
			}
			else
			{
				// Distinct IDs over both tier and chest images, so each graphic is requested once
				// per pass.
				int[] array = rewards.Select((MiniEventRewards x) => x.TierImageGraphicsId).Concat(rewards.Select((MiniEventRewards x) => x.ChestImageGraphicsId)).Distinct()
					.ToArray();
				for (int i = 0; i < array.Length; i++)
				{
					int graphicsId = array[i];
					// Copies i so each callback zeroes its own array slot.
					int idx = i;
					// Each finished load writes 0 into its slot; ID 0 or an already loaded ID
					// finishes at once inside LoadSprite.
					LoadSprite(graphicsId, delegate
					{
						array[idx] = 0;
					});
				}
				// j moves past zeroed slots and waits a frame otherwise, so the loop ends once
				// every load has called back, whether it succeeded or not.
				int j = 0;
				while (j < array.Length)
				{
					if (array[j] != 0)
					{
						yield return null;
					}
					else
					{
						j++;
					}
				}
				yield return null;
			}
		}

		private void LoadSprite(int graphicsId, Action finished)
		{
			// IDs of 0 or already loaded finish synchronously, before LoadSprite returns.
			if (graphicsId == 0 || _loadedSprites.ContainsKey(graphicsId))
			{
				finished();
			}
			else
			{
				GameMaster.Resources.GetAssetBundle(graphicsId, delegate(ResourceInfo resource, Action onFinish)
				{
					if (this != null && !UnityObjectExtensions.Destroyed(this))
					{
						if (resource != null && resource.Texture != null)
						{
							Sprite sprite = Sprite.Create(resource.Texture, new Rect(0f, 0f, resource.Texture.width, resource.Texture.height), new Vector2((float)resource.Texture.width / 2f, (float)resource.Texture.height / 2f));
							_loadedSprites.Add(graphicsId, sprite);
						}
						// finished runs whether or not a texture came back, so the waiting loop
						// never stalls on a failed load.
						finished();
						onFinish();
					}
					else
					{
						onFinish();
						finished();
					}
				});
			}
		}

		private void SetCorrectTab()
		{
			Tab selectedTab = SelectedTab;
			int i = 0;
			for (int count = _tabSetups.Count; i < count; i++)
			{
				TabSetup tmpTab = _tabSetups[i];
				tmpTab.IsActive.Value = tmpTab.Type == selectedTab;
				// Old listeners are removed first so repeated loads don't stack click handlers.
				tmpTab.Button.onClick.RemoveAllListeners();
				// Copied into locals so each closure keeps its own tab's index and type.
				int tmpIndex = tmpTab.IndexToCenterOn;
				tmpTab.Button.onClick.AddListener(delegate
				{
					OnClickTabButton(tmpIndex, tmpTab.Type);
				});
			}
		}

		private void UpdateTabs()
		{
			Tab selectedTab = SelectedTab;
			int i = 0;
			for (int count = _tabSetups.Count; i < count; i++)
			{
				TabSetup tabSetup = _tabSetups[i];
				tabSetup.IsActive.Value = tabSetup.Type == selectedTab;
			}
		}

		private void OnClickTabButton(int tmpIndex, Tab tab)
		{
			// Snaps at once, unlike a drag, which reports its end through OnCentered.
			_tabsSnap.Snap(tmpIndex, instant: true);
			SelectedTab = tab;
			UpdateTabs();
		}

		private MiniEventRankingList GetMiniEventRankingList()
		{
			HeroMiniEvent heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			if (heroMiniEvent == null)
			{
				GLog.Warning("Quest event ranking: Hero mini event is null");
				return null;
			}
			// The ranking is looked up by event ID and the hero's league.
			return _miniEventRankings.GetMiniEventRanking(_miniEvent.ID, heroMiniEvent.LeagueIndex);
		}

		private void SetupRanking(bool firstEnter = false)
		{
			MiniEventRankingList miniEventRankingList = GetMiniEventRankingList();
			if (miniEventRankingList == null)
			{
				GLog.Warning("Ranking list is null");
				return;
			}
			_grid.gameObject.Activate();
			IPlayerRankingPosition[] ladder = miniEventRankingList.Ladder;
			List<MiniEventRewards> rewards = _miniEvent.GetRewards();
			// gridIndex is the running grid index over both tier headers and players; it is what goes
			// into _indexesOfTierSlots.
			int gridIndex = 0;
			_grid.RemoveAllGridItems();
			_indexesOfTierSlots.Clear();
			// Normalised place of the hero's row, used to scroll to it on first enter.
			float rankingProgress = 0f;
			long lastBoundaryScore = 0L;
			int i = 0;
			for (int ladderLength = ladder.Length; i < ladderLength; i++)
			{
				IPlayerRankingPosition entry = ladder[i];
				bool isHero = entry.PlayerId == (long)GameMaster.Hero.ID;
				if (rewards != null)
				{
					int j = 0;
					for (int count = rewards.Count; j < count; j++)
					{
						MiniEventRewards miniEventRewards = rewards[j];
						// IndexValue, IsMyTierValue, MyScoreValue, ProgressValue and
						// RequiredAmountValue are written onto the reward objects that GetRewards
						// returned.
						miniEventRewards.IndexValue = j;
						// The hero is in a tier when Min <= Position <= Max.
						if (isHero && miniEventRewards.Min <= entry.Position && miniEventRewards.Max >= entry.Position)
						{
							miniEventRewards.IsMyTierValue = true;
							miniEventRewards.MyScoreValue = entry.Score;
							// lastBoundaryScore holds the score at the Max position of the last tier boundary
							// passed; progress stays unset until such a boundary is found.
							if (lastBoundaryScore != 0)
							{
								// For example, a hero score of 800 with the last boundary score at
								// 1000 gives 0.8.
								miniEventRewards.ProgressValue = (float)entry.Score / (float)lastBoundaryScore;
							}
						}
						// The ladder entry at a tier's Max position sets that tier's required
						// amount and becomes the boundary for later entries.
						if (miniEventRewards.Max == entry.Position)
						{
							lastBoundaryScore = (miniEventRewards.RequiredAmountValue = entry.Score);
						}
						// A tier header goes in just before the ladder entry at the tier's Min
						// position and takes that grid index.
						if (miniEventRewards.Min == entry.Position)
						{
							_grid.AddGridItem(miniEventRewards);
							_indexesOfTierSlots.Add(gridIndex);
							gridIndex++;
						}
					}
				}
				_grid.AddGridItem(entry);
				if (ladder[i].PlayerId == (long)GameMaster.Hero.ID)
				{
					// The hero's grid index over the ladder length minus one, e.g. index 5 with 11
					// entries gives 0.5; a ladder of one entry gives 0.
					rankingProgress = ladderLength > 1 ? (float)gridIndex / (float)(ladderLength - 1) : 0f;
				}
				gridIndex++;
			}
			// If row objects already exist they are refreshed in place; otherwise the positioner
			// is reset.
			if (_grid.CreatedBehavioursCount > 0)
			{
				if (firstEnter)
				{
					// The scroll is set one frame later; a normalised position of 1 is the top, so
					// progress 0.25 scrolls to 0.75.
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
					{
						_rankingScroll.verticalNormalizedPosition = 1f - rankingProgress;
					}, this));
				}
				_grid.RefreshCurrent();
			}
			else
			{
				_grid.ResetPositioner();
				if (firstEnter)
				{
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
					{
						_rankingScroll.verticalNormalizedPosition = 1f - rankingProgress;
					}, this));
				}
			}
		}

		protected override void OnDisable()
		{
			_miniEventRankings.OnRankingRefreshed = null;
			SelectedType = null;
			base.OnDisable();
		}

		private void Update()
		{
			// While a refresh is due, the timer text is blanked and RefreshRanking is called on
			// each frame this flag stays true.
			if (_miniEventRankings.IsNeededToBeRefreshed)
			{
				RefreshRanking();
				if (_timerLabel.text != string.Empty)
				{
					_timerLabel.text = string.Empty;
				}
				return;
			}
			// The label is rebuilt only when the whole-second value changes, not on every frame.
			int secondsLeft = _miniEventRankings.SecondsLeftToReload();
			if (secondsLeft != _lastSeconds)
			{
				_lastSeconds = secondsLeft;
				_timerLabel.text = Lexicon.GetByTextTag("I_TIER_RANKINGS_RELOAD", QLTextIconGetter.GetIconString(QLTextIconType.Timer) + StringFormatter.TimeWithSymbols(_lastSeconds));
			}
		}

		private void OnRankingRefreshed()
		{
			HeroMiniEvent heroMiniEvent = _miniEvent.GetHeroMiniEvent();
			if (heroMiniEvent == null)
			{
				GLog.Warning("Hero mini event is null");
				// The spinner is turned off on these early exits because no request follows to
				// turn it off.
				_isRefreshing.SetValue(false);
				return;
			}
			if (heroMiniEvent.LeagueIndex == 0)
			{
				GLog.Warning("League index is 0");
				_isRefreshing.SetValue(false);
				return;
			}
			GameMaster.Network.SendRequest(new GetMiniEventRankingRequest(heroMiniEvent.LeagueIndex, _miniEvent.ID), delegate
			{
				if (this != null && !UnityObjectExtensions.Destroyed(this))
				{
					// Rebuilds without firstEnter, so the scroll doesn't jump back to the hero.
					SetupRanking();
					RefreshSlots();
					_isRefreshing.SetValue(false);
				}
			});
		}

		private void RefreshRanking()
		{
			// During the first load a due refresh is only marked as refreshed; no spinner or fetch
			// starts.
			if (_isLoading)
			{
				_miniEventRankings.MarkAsRefreshed();
				return;
			}
			_isRefreshing.SetValue(true);
			_miniEventRankings.Refresh();
		}

		private void RefreshSlots(bool firstEnter = false)
		{
			List<MiniEventRewards> rewards = _miniEvent.GetRewards();
			if (rewards == null)
			{
				DisableAllSlots();
				return;
			}
			int slotIndex = 0;
			int i = 0;
			for (int count = rewards.Count; i < count; i++)
			{
				MiniEventRewards miniEventRewards = rewards[i];
				// slotIndex moves on only when a slot exists, so if one fails to instantiate the
				// next reward reuses that index.
				QLTierRankingSlotBehaviour slot = GetSlot(slotIndex);
				if (!(slot == null))
				{
					slot.gameObject.Activate();
					TiersSettings.TierRankingsSetup rankingSetup = new TiersSettings.TierRankingsSetup();
					slot.Set(miniEventRewards, rankingSetup, _settings, slotIndex);
					slotIndex++;
				}
			}
			// Slots whose keys are at or above slotIndex stay from an earlier, longer tier list and are
			// hidden; this loop reads _tierSlots by key, so the keys must run from 0 with no gaps.
			for (int j = slotIndex; j < _tierSlots.Count; j++)
			{
				_tierSlots[j].gameObject.Deactivate();
			}
		}

		private void DisableAllSlots()
		{
			foreach (KeyValuePair<int, QLTierRankingSlotBehaviour> item in _tierSlots.Each())
			{
				item.Value.gameObject.Deactivate();
			}
		}

		private QLTierRankingSlotBehaviour GetSlot(int i)
		{
			if (_tierSlots.TryGetValue(i, out var slot))
			{
				return slot;
			}
			// Instantiated under _tierSlotsParent and cached under index i for reuse.
			slot = UnityEngine.Object.Instantiate(_tierRankingSlot, _tierSlotsParent, worldPositionStays: false);
			if (slot == null)
			{
				GLog.Warning("Can't instantiate tier ranking slot");
				return null;
			}
			_tierSlots[i] = slot;
			return slot;
		}

		private void LoadBackground(MiniEvent miniEvent, Action finished)
		{
			// A null event or background ID 0 finishes at once and leaves the banner unchanged.
			int backgroundGraphicsId = ((miniEvent != null) ? miniEvent.BackgroundGraphicsID : 0);
			if (backgroundGraphicsId == 0)
			{
				finished();
				return;
			}
			GameMaster.Resources.GetAssetBundle(backgroundGraphicsId, delegate(ResourceInfo resource, Action onFinish)
			{
				if (this != null && !UnityObjectExtensions.Destroyed(this))
				{
					if (resource != null && resource.Texture != null)
					{
						// A missing texture leaves the previous banner in place.
						_topBanner.texture = resource.Texture;
					}
					finished();
					onFinish();
				}
				else
				{
					onFinish();
					finished();
				}
			});
		}
	}
}
