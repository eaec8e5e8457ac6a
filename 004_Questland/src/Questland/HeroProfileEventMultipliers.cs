/*
 * Shows the battle event's multiplier tiers and current multiplier on the hero profile, and flips
 * a switch when the event is no longer available. The tier slots come from a template spawner:
 * OnSlotsSpawned gives each tier its row of slot components and then fills the display. Before
 * that call, enabling the object or a RefreshRows event does nothing, because the tiers have no
 * slots yet. The ended-state switch is re-evaluated every frame, separately from the tier refresh.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class HeroProfileEventMultipliers : ExtendedMonoBehaviour
	{
		[SerializeField] private List<EventMultiplierTier> _tiersSetup;
		[SerializeField] private SwitchBehaviour _isEventEnded;
		[SerializeField] private TextMeshProUGUI _currentMultiplierLabel;

		private bool _hasSlotsSpawned;
		
		private BattleEventMultipliers Multipliers => GameMaster.World.BattleEvent.EventMultipliers;
		
		protected override void Awake()
		{
			ListenToEvents(GameEventType.RefreshRows);

			base.Awake();
		}

		public void OnSlotsSpawned(TemplateSpawnerBehaviour spawner)
		{
			GameObject[][] spawnedObjects = spawner.Spawner.SpawnedObjects;
			for (int i = 0; i < spawnedObjects.Length; i++)
			{
				GameObject[] rowObjects = spawnedObjects[i];
				// Spawned row i goes to tier i, so the serialized tier list needs at least as many
				// entries as the spawner has rows.
				_tiersSetup[i].Slots = rowObjects.Select(x => x.GetComponent<EventBattleModifierSlotBehaviour>()).ToList();
			}

			Setup();
			// Set only after the first Setup, so later refreshes run only once every tier holds
			// its slots.
			_hasSlotsSpawned = true;
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.RefreshRows:
					if (_hasSlotsSpawned)
					{
						Setup();
					}
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			if (_hasSlotsSpawned)
			{
				Setup();
			}
			
			base.OnEnable();
		}

		private void Setup()
		{
			SetupTiers();
			SetupCurrentMultiplier();
		}

		private void SetupCurrentMultiplier()
		{
			if (_currentMultiplierLabel != null)
			{
				// For example, a current multiplier of 2 is shown as "x2".
				_currentMultiplierLabel.text = $"x{Multipliers.CurrentMultiplier}";
			}
		}

		private void Update()
		{
			var isEventAvailable = GameMaster.World.BattleEvent.IsEventAvailable();
			// Polled every frame, so the switch follows the event's availability even when no game
			// event is raised.
			_isEventEnded.SetValue(!isEventAvailable, isEventAvailable);
		}

		private void SetupTiers()
		{
			for (int i = 0, iMax = _tiersSetup.Count; i < iMax; i++)
			{
				_tiersSetup[i].Setup();
			}
		}
	}
}
