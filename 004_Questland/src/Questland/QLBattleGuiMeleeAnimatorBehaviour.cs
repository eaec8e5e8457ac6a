/*
 * Plays a melee hit animation over the first defender of a melee attack. The enemy camera arrives
 * through the NewBattleEnemyCamera game event and is stored. When a performed attack hit comes in,
 * the handler picks the critical or normal set of containers and animators from the first
 * defender's critical flag and chooses one pair at random. It then moves that container to the
 * defender's hit marker, converted to canvas space, and fires the "attack" trigger. Nothing is
 * shown before the camera event arrives, because SetPosition refuses to place a container without
 * a camera.
 */
using UnityEngine;
using System;
using Questland;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using System.Collections.Generic;

namespace Questland
{
	public class QLBattleGuiMeleeAnimatorBehaviour : QLBattleGuiBehaviour, IWarriorListenerView
	{
		[SerializeField]
		private Transform[] _attackContainer;

		[SerializeField]
		private Animator[] _attackAnimator;

		[SerializeField]
		private Transform[] _critAttackContainer;

		[SerializeField]
		private Animator[] _critAttackAnimator;

		private Camera _enemyCamera;

		protected override void Awake()
		{
			ListenToEvents(new GameEventType[1] { GameEventType.NewBattleEnemyCamera });
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.NewBattleEnemyCamera:
				_enemyCamera = (Camera)gameEvent.Parameter;
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// Returns false and leaves the container where it was when the camera, container, defender
		/// or its WarriorCustomData is missing. The caller fires the animation only on true.
		/// </summary>
		private bool SetPosition(Component container, IWarriorModel defender)
		{
			if (_enemyCamera == null || container == null || defender == null)
			{
				return false;
			}
			WarriorCustomData warriorCustomData = defender.CustomData as WarriorCustomData;
			if (warriorCustomData == null)
			{
				return false;
			}
			container.transform.position = QLUIUtils.WorldToCanvas(_enemyCamera, warriorCustomData.HitMarkerPosition());
			return true;
		}

		public void Clear()
		{
		}

		public void HandleInit(object sender, WarriorEventArgs e)
		{
		}

		public void HandleAttack(object sender, WarriorEventArgs e)
		{
		}

		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
			if (e == null || e.Attack == null || e.Flow == null || e.Attack.Type != AttackType.Melee)
			{
				return;
			}
			List<DefenderInfo> allDefenders = e.Attack.GetAllDefenders();
			if (allDefenders == null || allDefenders.Count < 1)
			{
				return;
			}
			// Only the first defender gets an animation, even when the attack lists several.
			DefenderInfo defenderInfo = allDefenders[0];
			// Containers and animators are parallel arrays, and one index selects from both, so
			// each pair must line up in the inspector.
			Transform[] containers = (defenderInfo.IsCritical ? _critAttackContainer : _attackContainer);
			Animator[] animators = (defenderInfo.IsCritical ? _critAttackAnimator : _attackAnimator);
			int index = GMath.RandomInt(0, animators.Length);
			// The index is drawn from the animator array's length, so it is also checked against
			// the container array, which may be shorter. An out-of-range index logs a warning and
			// skips the animation.
			if (index >= containers.Length || index >= animators.Length)
			{
				Log.Message(MessageType.Warning, "wrong random index for attack animation: " + index);
				return;
			}
			IWarriorModel defender = e.Flow.BattleInfo().GetWarrior(defenderInfo.ID);
			if (SetPosition(containers[index], defender))
			{
				animators[index].SetTrigger("attack");
			}
		}

		public void HandleDefense(object sender, WarriorEventArgs e)
		{
		}
	}
}
