/*
 * Shows floating damage and heal numbers over warriors when an attack hits. Labels come from four
 * pools: enemy or hero, each split into normal or critical. Each pool is filled from its template
 * at Start and grows on demand. A label counts as free while its GameObject is inactive. After a
 * label is shown, a delayed job deactivates it 4 seconds later, which returns it to its pool.
 * Enemy labels are placed on screen through the enemy camera. That camera is received from the
 * NewBattleEnemyCamera event, and no numbers appear before it arrives.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Questland
{
	public class QLBattleGuiAttackNumbersBehaviour : QLBattleGuiBehaviour, IAttackView
	{
		[SerializeField]
		private GameObject _enemyHitLabelTemplate;

		[SerializeField]
		private GameObject _enemyCritHitLabelTemplate;

		[SerializeField]
		private GameObject _heroHitLabelTemplate;

		[SerializeField]
		private GameObject _heroCritHitLabelTemplate;

		private Camera _enemyCamera;

		/// <summary>
		/// Labels made per pool at Start, and the number added each time a pool has no free label.
		/// </summary>
		private const int INITIAL_PRELOADED_COUNT = 4;
		private const int INCREMENTAL_COUNT = 2;
		/// <summary>
		/// Fixed local Y for every hero label, since hero numbers are not tied to a world position.
		/// </summary>
		private const int HERO_LABEL_POSITION_Y = -370;

		private readonly List<QLBattleGuiLogNumberBehaviour> _enemyHitLabels = new List<QLBattleGuiLogNumberBehaviour>();
		private readonly List<QLBattleGuiLogNumberBehaviour> _enemyCritHitLabels = new List<QLBattleGuiLogNumberBehaviour>();
		private readonly List<QLBattleGuiLogNumberBehaviour> _heroHitLabels = new List<QLBattleGuiLogNumberBehaviour>();
		private readonly List<QLBattleGuiLogNumberBehaviour> _heroCritHitLabels = new List<QLBattleGuiLogNumberBehaviour>();

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewBattleEnemyCamera);
			base.Awake();
		}

		protected override void OnDisable()
		{
			if (enabled)
			{
				GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			}

			base.OnDisable();
		}

		private void Start()
		{
			Preload(_enemyHitLabels, _enemyHitLabelTemplate, INITIAL_PRELOADED_COUNT);
			Preload(_enemyCritHitLabels, _enemyCritHitLabelTemplate, INITIAL_PRELOADED_COUNT);
			Preload(_heroHitLabels, _heroHitLabelTemplate, INITIAL_PRELOADED_COUNT);
			Preload(_heroCritHitLabels, _heroCritHitLabelTemplate, INITIAL_PRELOADED_COUNT);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.NewBattleEnemyCamera:
				{
					_enemyCamera = (Camera)gameEvent.Parameter;
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// Instances are parented under this object with scale reset to one and position reset to
		/// zero. A template instance without the label component is destroyed and skipped, so the
		/// pool can end up smaller than count. A non-GameObject result stops the loop.
		/// </summary>
		private void Preload(ICollection<QLBattleGuiLogNumberBehaviour> container, UnityEngine.Object template, int count)
		{
			for (int i = 0; i < count; ++i)
			{
				GameObject instance = Instantiate(template, transform) as GameObject;
				if (instance == null)
				{
					return;
				}
				instance.transform.localScale = Vector3.one;
				instance.transform.localPosition = Vector3.zero;

				QLBattleGuiLogNumberBehaviour behaviour = instance.GetComponent<QLBattleGuiLogNumberBehaviour>();
				if (behaviour == null)
				{
					Destroy(instance);
					continue;
				}

				container.Add(behaviour);
			}
		}

		private QLBattleGuiLogNumberBehaviour GetOrCreateEnemyHitLabel(bool isCritical)
		{
			return isCritical ?
				GetOrCreateLabel(_enemyCritHitLabels, _enemyCritHitLabelTemplate) :
				GetOrCreateLabel(_enemyHitLabels, _enemyHitLabelTemplate);
		}

		private QLBattleGuiLogNumberBehaviour GetOrCreateHeroHitLabel(bool isCritical)
		{
			return isCritical ?
				GetOrCreateLabel(_heroCritHitLabels, _heroCritHitLabelTemplate) :
				GetOrCreateLabel(_heroHitLabels, _heroHitLabelTemplate);
		}

		/// <summary>
		/// Example: four labels in a pool are all still showing when a fifth hit arrives. Two more
		/// are created, one of them is activated and returned, and the pool now holds six. Null is
		/// returned only if growing produced no usable label.
		/// </summary>
		private QLBattleGuiLogNumberBehaviour GetOrCreateLabel(List<QLBattleGuiLogNumberBehaviour> labels, UnityEngine.Object template)
		{
			QLBattleGuiLogNumberBehaviour label = GetInactiveLabel(labels);
			if (label == null)
			{
				Preload(labels, template, INCREMENTAL_COUNT);
				label = GetInactiveLabel(labels);
			}

			if (label != null)
			{
				label.gameObject.Activate();
			}
			return label;
		}

		private QLBattleGuiLogNumberBehaviour GetInactiveLabel(List<QLBattleGuiLogNumberBehaviour> labels)
		{
			for (int i = 0; i < labels.Count; ++i)
			{
				QLBattleGuiLogNumberBehaviour label = labels[i];
				if (!label.gameObject.activeSelf)
				{
					return label;
				}
			}
			return null;
		}

		private void AnimateAllHits(BattleInfo battleInfo, IAttackModel attack)
		{
			if (battleInfo == null || attack == null)
			{
				return;
			}

			// A Wait attack whose attacker has healing shows that heal as a number over the
			// attacker itself.
			if (attack.Type == AttackType.Wait && attack.GetAttacker().Heal > 0)
			{
				AnimateHitDamage(battleInfo, attack, attack.GetAttacker(), battleInfo.GetAttacker(attack));
			}

			List<Attack.DefenderInfo> defenders = attack.GetAllDefenders();
			if (defenders == null)
			{
				return;
			}

			for (int i = 0, iMax = defenders.Count; i < iMax; ++i)
			{
				Attack.DefenderInfo defender = defenders[i];
				// Defenders whose ID does not resolve to a warrior in the battle are skipped.
				IWarriorModel warrior = battleInfo.GetWarrior(defender.ID);
				if (warrior == null)
				{
					continue;
				}

				AnimateHitDamage(battleInfo, attack, defender, warrior);
			}
		}

		private void AnimateHitDamage(BattleInfo info, IAttackModel attack, Attack.ParticipantInfo participant, IWarriorModel defender)
		{
			if (_enemyCamera == null || info == null || attack == null || participant == null || defender == null)
			{
				return;
			}

			WarriorCustomData defenderCustomData = defender.CustomData as WarriorCustomData;
			if (defenderCustomData == null)
			{
				return;
			}

			Attack.DefenderInfo defenderInfo = participant as Attack.DefenderInfo;
			// A hit counts as critical only if it was flagged critical and also did damage, so for
			// example a critical hit for 0 damage uses the normal label.
			bool isCritical = defenderInfo != null && defenderInfo.IsCritical && defenderInfo.DamageAcquired > 0;

			// These three player AI kinds use the hero label pools and the fixed hero position;
			// every other warrior gets an enemy label over its hit marker.
			bool isHero = defender.InitialStats.AI == WarriorAI.PlayerAttacker || defender.InitialStats.AI == WarriorAI.PlayerCampaign || defender.InitialStats.AI == WarriorAI.PlayerEventBoss;
			QLBattleGuiLogNumberBehaviour hitLabel = isHero ? GetOrCreateHeroHitLabel(isCritical) : GetOrCreateEnemyHitLabel(isCritical);
			if (hitLabel == null)
			{
				return;
			}

			if (isHero)
			{
				hitLabel.transform.localPosition = new Vector2(0f, HERO_LABEL_POSITION_Y);
			}
			else
			{
				hitLabel.transform.position = QLUIUtils.WorldToCanvas(_enemyCamera, defenderCustomData.HitMarkerPosition());
			}

			// The label is given a target 10 units above its start point.
			Vector3 jumpTarget = hitLabel.transform.localPosition + new Vector3(0f, 10f, 0f);
			hitLabel.SetDamage(info, attack, participant, jumpTarget);


			// The job is registered with this as its creator so OnDisable can cancel it. The label
			// is deactivated rather than destroyed, which keeps it in the pool.
			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(4d, delegate ()
			{
				if (this == null || hitLabel == null)
				{
					return;
				}

				hitLabel.gameObject.SetActive(false);
			}, this));
		}

		public void Clear()
		{
		}

		public void HandleAttackPerforming(object sender, AttackEventArgs e)
		{
		}

		public void HandleAttackHit(object sender, AttackEventArgs e)
		{
			if (e == null || e.Attack == null || e.Flow == null)
			{
				return;
			}
			AnimateAllHits(e.Flow.BattleInfo(), e.Attack);
		}
	}
}
