/*
 * Lists the battle event's bosses, placing regular and guild bosses into two separate pools of
 * slot instances under one parent. SetupList hides every pooled slot, then walks the bosses and
 * reuses or instantiates a slot per boss by running index. It runs on Show and on the
 * RefreshEventBossesList game event. When Show finds no bosses it asks the server for a refresh
 * and rebuilds in the response callback. If the battle event is unavailable, the popup closes
 * itself instead of showing.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class QLEventBossesListPopup : GenericPopupBehaviour
	{
		[SerializeField] private RectTransform _parentForBosses;
		[SerializeField] private QLEventBossesListPopupSlot _slotPrefab;
		[SerializeField] private QLEventBossesListPopupSlot _guildBossPrefab;

		private SingleEventMode _singleEventMode;

		/// <summary>
		/// Falls back to the global battle event's Bosses mode when _singleEventMode is null, which
		/// Show and Hide both set.
		/// </summary>
		private SingleEventMode BossesMode
		{
			get { return _singleEventMode ?? GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses); }
		}

		private Bosses Bosses
		{
			get { return BossesMode != null ? BossesMode.GetBosses() : null; }
		}

		private readonly List<QLEventBossesListPopupSlot> _spawnedSlots = new List<QLEventBossesListPopupSlot>();
		private readonly List<QLEventBossesListPopupSlot> _spawnedGuildSlots = new List<QLEventBossesListPopupSlot>();
		private int _lastSetupBossesCount;

		protected override void Awake()
		{
			// Listening is registered before base.Awake runs.
			ListenToEvents(new[] { GameEventType.RefreshEventBossesList });
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.RefreshEventBossesList:
					SetupList();
					break;
				default:
					base.OnGameEvent(gameEvent);
					break;
			}
		}

		public override TweenBase Show(object parameter)
		{
			if (!GameMaster.World.BattleEvent.IsEventAvailable())
			{
				CloseSelf();
				return null;
			}

			_singleEventMode = null;
			SetupList();
			// An empty list triggers a server refresh; the callback rebuilds the list without
			// reading the response.
			if (_lastSetupBossesCount == 0)
			{
				GameMaster.Network.SendRequest(new BossesRefreshEventBossesRequest(), x =>
				{
					SetupList();
				});
			}
			return base.Show(parameter);
		}

		public override TweenBase Hide()
		{
			_singleEventMode = null;
			return base.Hide();
		}

		private void SetupList()
		{
			// All pooled slots are hidden first, so slots left over from a longer previous list
			// stay hidden after the rebuild.
			for (int i = 0, n = _spawnedSlots.Count; i < n; i++)
			{
				var slot = _spawnedSlots[i];
				slot.gameObject.Deactivate();
			}

			for (int i = 0, n = _spawnedGuildSlots.Count; i < n; i++)
			{
				var slot = _spawnedGuildSlots[i];
				slot.gameObject.Deactivate();
			}

			if (Bosses == null)
			{
				return;
			}

			int slotSpawned = 0;
			int guildSlotSpawned = 0;

			var bosses = Bosses.GetAll();
			// The count includes null entries, which are skipped below without taking a slot.
			_lastSetupBossesCount = bosses.Count;
			for (int i = 0, n = bosses.Count; i < n; i++)
			{
				var boss = bosses[i];
				if (boss == null)
				{
					GLog.Warning("boss is null");
					continue;
				}

				// Each pool has its own counter: bosses [regular, guild, regular] use regular
				// slots 0 and 1 and guild slot 0.
				var slot = boss.IsGuildBoss ? GetGuildSlot(guildSlotSpawned++) : GetSlot(slotSpawned++);
				if (slot == null)
				{
					// A failed instantiation stops the rebuild, leaving any remaining bosses
					// unshown.
					break;
				}

				slot.gameObject.Activate();
				slot.Setup(boss);
			}
		}

		private QLEventBossesListPopupSlot GetSlot(int i)
		{
			// Indices are requested in order from 0, so a missing index is always the next one and
			// a single instance appended to the pool covers it.
			if (_spawnedSlots.Count > i)
			{
				return _spawnedSlots[i];
			}

			var instantiatedSlot = Instantiate(_slotPrefab, _parentForBosses, false);
			if (instantiatedSlot == null)
			{
				GLog.Warning("Boss Slot is null after instantiate");
				return null;
			}

			_spawnedSlots.Add(instantiatedSlot);
			return instantiatedSlot;
		}

		private QLEventBossesListPopupSlot GetGuildSlot(int i)
		{
			if (_spawnedGuildSlots.Count > i)
			{
				return _spawnedGuildSlots[i];
			}

			var instantiatedSlot = Instantiate(_guildBossPrefab, _parentForBosses, false);
			if (instantiatedSlot == null)
			{
				GLog.Warning("Boss Slot is null after instantiate");
				return null;
			}

			_spawnedGuildSlots.Add(instantiatedSlot);
			return instantiatedSlot;
		}
	}
}
