/*
 * Shows a tier ranking in two snap-scrolled tabs: a list of tier slots, and a top-player list in
 * which tier headers are interleaved with player rows. The ranking is chosen by the static
 * SelectedType and cached until OnDisable clears it; if none exists on enable, a refresh is
 * requested and setup runs from its callback. Update shows a countdown to the next reload and
 * triggers a refresh when the ranking says it is due. The refresh event rebuilds both tabs and
 * clears the _isRefreshing flag. Tier slots are created lazily and kept by index for reuse.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
	public class QLTierRankingPanelBehaviour : GenericPanel
	{
		public enum Tab
		{
			Tiers,
			TopPlayers
		}

		[SerializeField]
		private TiersSettings _settings;

		[SerializeField]
		private ScrollRectSnap _tabsSnap;

		[SerializeField]
		private TextMeshProUGUI _timerLabel;

		// ---- tier ranking tab ---

		[Header("Tiers Tab")]

		[SerializeField]
		private ScrollRectEx _tiersScroll;

		[SerializeField]
		private RectTransform _tierSlotsParent;

		[SerializeField]
		private QLTierRankingSlotBehaviour _tierRankingSlot;

		// ---- ranking tab ---

		[Header("Ranking")]

		[SerializeField]
		private ScrollRectEx _rankingScroll;

		[SerializeField]
		private TierRankingPositionSlotBehaviour _rankPositionPrefab;

		[SerializeField]
		private QLLoopGrid _grid;

		// ---

		[Header("Refreshing")]

		[SerializeField]
		private SwitchBehaviour _isRefreshing;

#pragma warning disable 0649  // left for inspector usage
		[Header("Scren Tabs")]

		[SerializeField]
		private List<TabSetup> _tabSetups;

		[System.Serializable]
		private struct TabSetup
		{
			public Tab Type;
			public Button Button;
			public SwitchBehaviour IsActive;
			public int IndexToCenterOn;
		}
#pragma warning restore 0649

		public static string SelectedType;

		private static Tab SelectedTab;

		// ---

		private TierRankings _tierRankings;
		private TierRanking _tierRanking;
		private int _lastSeconds;

		private readonly HashSet<int> _indexesOfTierSlots = new HashSet<int>();
		private readonly Dictionary<int, QLTierRankingSlotBehaviour> _tierSlots = new Dictionary<int, QLTierRankingSlotBehaviour>();

		public override Rect BackButtonRect()
		{
			return new Rect(100000, 100000, 10000, 1000);
		}

		private TierRankings TierRankings
		{
			// Lazy lookups: a null result is not cached, so each access retries until a value
			// exists.
			get { return _tierRankings ?? (_tierRankings = Di.Resolve<TierRankings>()); }
		}

		private TierRanking TierRanking
		{
			get { return _tierRanking ?? (_tierRanking = TierRankings.GetByRankingType(SelectedType)); }
		}

		protected override void Awake()
		{
			_grid.OnGridItemCreateDelegate += CreateSlot;
			_grid.OnUpdateGridItemDelegate += SetComponent;
			_tabsSnap.OnDragEndIndexEvent += OnCentered;

			base.Awake();
		}

		private void OnCentered(int snapIndex)
		{
			// The snap page index is cast straight to Tab, so page order must match the enum: 0 is
			// Tiers, 1 is TopPlayers.
			SelectedTab = (Tab)snapIndex;
			UpdateTabs();
		}

		private void SetComponent(object item, MonoBehaviour behaviour, int slotindex)
		{
			var positionSlot = behaviour as TierRankingPositionSlotBehaviour;
			var slotSetup = _settings.GetTierRankingSetup(SelectedType);
			// The grid passes a flat index; SetupRanking recorded which indexes hold tier headers,
			// and those get a SingleTier while the rest get a PlayerRankingPosition.
			if (_indexesOfTierSlots.Contains(slotindex))
			{
				var tierItem = item as SingleTier;
				if (positionSlot != null)
				{
					positionSlot.SetTierSlot(tierItem, slotSetup);
				}

				return;
			}

			var playerItem = item as PlayerRankingPosition;
			if (positionSlot != null)
			{
				positionSlot.Set(playerItem, slotSetup);
			}
		}

		private MonoBehaviour CreateSlot()
		{
			return Instantiate(_rankPositionPrefab, _grid.transform, worldPositionStays: false);
		}

		protected override void OnEnable()
		{
			SelectedTab = Tab.Tiers;
			// Every enable starts on the Tiers tab, snapped immediately.
			_tabsSnap.Snap((int)Tab.Tiers, true);

			TierRankings.OnTierRankingsRefreshed += OnRankingRefreshed;

			var ranking = TierRanking;
			if (ranking == null)
			{
				var tierRankings = Di.Resolve<TierRankings>();
				if (tierRankings != null)
				{
					// Setup waits for the refresh callback when no ranking is available yet.
					tierRankings.Refresh(SelectedType, SetupOnEnable);
				}
			}
			else
			{
				SetupOnEnable();
			}

			base.OnEnable();
		}

		private void SetupOnEnable()
		{
			RefreshSlots(firstEnter: true);
			SetupRanking(firstEnter: true);
			SetCorrectTab();
		}

		private void SetCorrectTab()
		{
			var selected = SelectedTab;
			for (int i = 0, to = _tabSetups.Count; i < to; i++)
			{
				var tab = _tabSetups[i];
				tab.IsActive.Value = tab.Type == selected;
				// Clearing listeners first keeps repeated enables from stacking handlers; the
				// index and tab are captured per iteration.
				tab.Button.onClick.RemoveAllListeners();
				var tmpIndex = tab.IndexToCenterOn;
				tab.Button.onClick.AddListener(() => OnClickTabButton(tmpIndex, tab.Type));
			}
		}

		private void UpdateTabs()
		{
			var selected = SelectedTab;
			for (int i = 0, to = _tabSetups.Count; i < to; i++)
			{
				var tab = _tabSetups[i];
				tab.IsActive.Value = tab.Type == selected;
			}
		}

		private void OnClickTabButton(int tmpIndex, Tab tab)
		{
			_tabsSnap.Snap(tmpIndex);
			SelectedTab = tab;
			UpdateTabs();
		}

		private void SetupRanking(bool firstEnter = false)
		{
			var ranking = TierRanking;
			if (ranking == null)
			{
				GLog.Warning("ranking is null");
				_grid.gameObject.Deactivate();
				return;
			}

			_grid.gameObject.Activate();

			var rankingPositions = ranking.RankingPositions;
			var tiers = ranking.Top100Tiers;
			var totalItemsCount = 0;
			// The grid is rebuilt from scratch on every call.
			_grid.RemoveAllGridItems();
			_indexesOfTierSlots.Clear();

			float rankingProgress = 0f;
			for (int i = 0, to = rankingPositions.Count; i < to; i++)
			{
				var pos = rankingPositions[i].Position;
				if (tiers.Count > 0)
				{
					// A tier header is inserted only when the next tier's Min equals this row's
					// position exactly, and each tier is used once.
					if (tiers[0].Min == pos)
					{
						_grid.AddGridItem(tiers[0]);
						tiers.RemoveAt(0);
						// The index set is cleared above, so only this refresh's header indexes
						// are marked as tier headers.
						_indexesOfTierSlots.Add(totalItemsCount);
						totalItemsCount++;
					}
				}

				_grid.AddGridItem(rankingPositions[i]);
				if (rankingPositions[i].PlayerId == GameMaster.Hero.ID)
				{
					// Fraction of the hero's row within the list. With 11 rankings and the hero at
					// item 5, progress is 0.5. A single ranking gives 0.
					rankingProgress = to > 1 ? (float)totalItemsCount/(to - 1f) : 0f;
				}
				totalItemsCount++;
			}

			// Grids that already have slot behaviours are refreshed in place; otherwise they are
			// repositioned.
			if (_grid.CreatedBehavioursCount > 0)
			{
				if (firstEnter)
				{
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
					{
						// Applied one frame later; a normalized position of 1 is the top, so
						// progress 0 scrolls to the top and 0.5 to the middle.
						_rankingScroll.verticalNormalizedPosition = 1f - rankingProgress;
					}, this));
				}
				_grid.RefreshCurrent();
				return;
			}

			_grid.Reposition();

			if (firstEnter)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					_rankingScroll.verticalNormalizedPosition = 1f - rankingProgress;
				}, this));
			}
		}

		protected override void OnDisable()
		{
			TierRankings.OnTierRankingsRefreshed -= OnRankingRefreshed;
			// Dropping the caches and SelectedType makes the next enable resolve everything again.
			_tierRankings = null;
			_tierRanking = null;
			SelectedType = null;

			base.OnDisable();
		}

		private void Update()
		{
			if (TierRanking == null)
			{
				if (_timerLabel.text != string.Empty)
				{
					_timerLabel.text = string.Empty;
				}
				return;
			}

			// While a refresh is in flight the timer stays blank and no further refresh is
			// requested.
			if (_isRefreshing.Value)
			{
				if (_timerLabel.text != string.Empty)
				{
					_timerLabel.text = string.Empty;
				}
				return;
			}

			if ( TierRanking.IsNeededToBeRefreshed )
			{
				// RefreshRanking sets _isRefreshing, so later frames stop at the check above until
				// OnRankingRefreshed clears it.
				RefreshRanking();
				if (_timerLabel.text != string.Empty)
				{
					_timerLabel.text = string.Empty;
				}
				return;
			}

			var seconds = TierRanking.SecondsLeftToReload();
			// The label is rebuilt only when the value from SecondsLeftToReload changes, not every
			// frame.
			if (seconds == _lastSeconds)
			{
				return;
			}
			_lastSeconds = seconds;
			_timerLabel.text = Lexicon.GetByTextTag( "I_TIER_RANKINGS_RELOAD", QLTextIconGetter.GetIconString(QLTextIconType.Timer) + StringFormatter.TimeWithSymbols(_lastSeconds));
		}

		private void OnRankingRefreshed()
		{
			RefreshSlots();
			SetupRanking();
			_isRefreshing.SetValue(false, true);
		}

		private void RefreshRanking()
		{
			_isRefreshing.SetValue(true, true);
			TierRankings.Refresh(SelectedType, null);
		}

		private void RefreshSlots(bool firstEnter = false)
		{
			if (TierRanking == null)
			{
				DisableAllSlots();
				return;
			}

			var tiers = TierRanking.Tiers;
			if (tiers == null)
			{
				return;
			}

			var i = 0;
			// i counts slots actually filled while j walks the tiers; a tier whose slot cannot be
			// created leaves the same index for the next tier.
			for (var j = 0; j < tiers.Count; j++)
			{
				var tier = tiers[j];
				var slot = GetSlot(i);
				if (slot == null)
				{
					continue;
				}

				slot.gameObject.Activate();
				var rankingSetup = _settings.GetTierRankingSetup(tier.RankingTierType());
				if (rankingSetup == null)
				{
					GLog.Warning("Not found settings for tier ranking type", "Not found settings for rank type: " + tier.RankingTierType());
					gameObject.Deactivate();
					continue;
				}
				slot.Set(tier, rankingSetup, _settings, i);
				i++;
			}

			// Slots left over from a longer previous tier list are hidden; keys run from 0 because
			// GetSlot is asked for indexes in order.
			for (int j = i; j < _tierSlots.Count; j++)
			{
				_tierSlots[j].gameObject.Deactivate();
			}

			if (_tiersScroll != null && firstEnter)
			{
				// Scrolls the tier list by TiersProgress, with 1 meaning the top.
				_tiersScroll.verticalNormalizedPosition = 1f - TierRanking.TiersProgress();
			}
		}

		private void DisableAllSlots()
		{
			var enumerator = _tierSlots.Each().GetEnumerator();
			while (enumerator.MoveNext())
			{
				var entry = enumerator.Current;
				entry.Value.gameObject.Deactivate();
			}
		}

		private QLTierRankingSlotBehaviour GetSlot(int i)
		{
			QLTierRankingSlotBehaviour slot;
			if (_tierSlots.TryGetValue(i, out slot))
			{
				return slot;
			}

			// New slots are parented without keeping world position and cached under i for reuse.
			slot = Instantiate(_tierRankingSlot, _tierSlotsParent, false);
			if (slot == null)
			{
				GLog.Warning("Can't instantiate tier ranking slot");
				return null;
			}

			_tierSlots[i] = slot;
			return slot;
		}
	}
}
