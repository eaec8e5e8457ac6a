/*
 * Drives the hero's Spine body animator in battle. Battle flow events become animator triggers and
 * sounds, and the component raises its own hit, attack-finished and defense-finished events back
 * to the flow. Battle begin and end game events toggle the idle state machine's battle flag: the
 * regular flag for the user's main hero, the PvP flag for any other hero. One action can be queued
 * through OnSet to run after Start.
 */
using System;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;

namespace Questland
{
	[RequireComponent(typeof(Animator))]
	public class SpineBodyBehaviour : BodyBehaviour, IWarriorActionView
	{
		private bool _wasInitialized;
		/// <summary>
		/// Holds only one pending action; a second OnSet call before Start replaces the first.
		/// </summary>
		private Action _onInitialized;
		private bool _waitingForSpellToFinish;
		private const string HERO_HIT_TRIGGER = "get_hit";
		private const string HERO_ATTACK_TRIGGER = "attack";
		private const string HERO_DODGE_TRIGGER = "dodge";
		private const string HERO_DIED_TRIGGER = "died";
		/// <summary>
		/// Set by HandleInit and used by HandleDefense to find this warrior's defender entry; it
		/// stays 0 until HandleInit runs.
		/// </summary>
		private int _warriorID;

		/// <summary>
		/// Seconds from the start of a melee attack to raising the hit and finished events, and the
		/// delay before OnDefenseFinished.
		/// </summary>
		private const float MELEE_HIT_DURATION = 0.4f;

		protected override void Awake()
		{ 
			ListenToEvents(GameEventType.BattleBegin, GameEventType.BattleEnded);
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();

			_wasInitialized = true;
			if (_onInitialized != null)
			{
				_onInitialized();
			}
		}

		/// <summary>
		/// Initialized with empty delegates so they can be invoked without null checks; Clear
		/// restores this state and drops all subscribers.
		/// </summary>
		public event EventHandler<WarriorEventArgs> OnAttackHit = delegate{};

		public event EventHandler<WarriorEventArgs> OnAttackFinished = delegate{};

		public event EventHandler<WarriorEventArgs> OnDefenseFinished = delegate { };

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (UserMainHero)
			{
				switch (gameEvent.Type)
				{
					case GameEventType.BattleBegin:
						if (this.HeroIdleStateMachine != null)
						{
							this.HeroIdleStateMachine.DuringBattle = true;
						}
						break;

					case GameEventType.BattleEnded:
						if (this.HeroIdleStateMachine != null)
						{
							this.HeroIdleStateMachine.DuringBattle = false;
						}
						break;
				}
			}
			else
			{
				switch (gameEvent.Type)
				{
					case GameEventType.BattleBegin:
						if (this.HeroIdleStateMachine != null)
						{
							this.HeroIdleStateMachine.DuringPvpBattle = true;
						}
						break;

					case GameEventType.BattleEnded:
						if (this.HeroIdleStateMachine != null)
						{
							this.HeroIdleStateMachine.DuringPvpBattle = false;
						}
						break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		private void PerformAttack()
		{
			if (Animator != null)
			{
				Animator.SetTrigger(HERO_ATTACK_TRIGGER);
			}
		}
		
		private void Dodge()
		{
			if (Animator != null)
			{
				Animator.SetTrigger(HERO_DODGE_TRIGGER);
			}
		}

		private void GetHit()
		{
			if (Animator != null)
			{
				Animator.SetTrigger(HERO_HIT_TRIGGER);
			}
		}

		private void Die()
		{
			if (Animator != null)
			{
				Animator.SetTrigger(HERO_DIED_TRIGGER);
			}
		}

		public void OnSet(Action action)
		{
			if (action == null)
			{
				Log.Message(MessageType.Warning,"action is null");

				return;
			}

			if (_wasInitialized)
			{
				action();
			}
			else
			{
				_onInitialized = action;
			}
		}

		public void OnPvpAttackAnimationEvent()
		{
			
		}

		/// <summary>
		/// Sets the PvP flag; BattleEnded clears it again only for heroes that are not the user's
		/// main hero.
		/// </summary>
		public void ToggleWaitingForBattleAnimation()
		{
			if (this.HeroIdleStateMachine != null)
			{
				this.HeroIdleStateMachine.DuringPvpBattle = true;
			}
		}

		public void Clear()
		{
			OnAttackHit = delegate{} ;
			OnAttackFinished = delegate { };
			OnDefenseFinished = delegate { };
		}

		public void HandleInit(object sender, WarriorEventArgs e)
		{
			if (e == null || e.Warrior == null)
			{
				return;
			}
			
			_warriorID = e.Warrior.InitialStats.ID;
		}

		/// <summary>
		/// The melee animation plays for every hero, but for the user's main hero this returns
		/// before OnAttackHit and OnAttackFinished are raised. Attack types other than Melee, Wait
		/// and Info raise neither event.
		/// </summary>
		public void HandleAttack(object sender, WarriorEventArgs e)
		{
			if (e == null || e.Attack == null)
			{
				return;
			}

			if (e.Attack.Type == AttackType.Melee)
			{
				if (e.Warrior != null && e.Warrior.InitialStats.Gender == HeroCharacteristics.Gender.Male)
				{
					Audio.PlaySound("hero_attack_moan");
				}
			}

			if (e.Attack.Type == AttackType.Melee)
			{
				PerformAttack();
			}

			if (UserMainHero)
			{
				return;
			}

			switch (e.Attack.Type)
			{
				case AttackType.Melee:
					// Melee hit and finish are raised together 0.4 s later through a job; Wait and
					// Info raise both at once.
					var del = Job.CreateDelayedSec(MELEE_HIT_DURATION, () =>
					{
						OnAttackHit(this, e);
						OnAttackFinished(this, e);
					});
					GameMaster.Jobs.AddJob(del);
					break;

				case AttackType.Wait:
				case AttackType.Info:
					OnAttackHit(this, e);
					OnAttackFinished(this, e);
					break;
			}
		}

		/// <summary>
		/// Only plays the melee hit sound, choosing the critical variant from the first defender.
		/// </summary>
		public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
		{
			if (e == null || e.Attack == null)
			{
				return;
			}

			if (e.Attack.Type == AttackType.Melee)
			{
				var defenders = e.Attack.GetAllDefenders();
				if(defenders != null && defenders.Count > 0)
				{
					Audio.PlaySound(defenders[0].IsCritical? "hero_critical_attack":"hero_attack");
				}
			}
		}

		/// <summary>
		/// For a living warrior, a dodge takes priority over a hit. Melee plays a hurt sound when
		/// the damage is above 0 and the defense sound otherwise. The hit animation is skipped for
		/// heal spells. A dead warrior plays the death trigger. With non-null arguments,
		/// OnDefenseFinished fires 0.4 s later in every case.
		/// </summary>
		public void HandleDefense(object sender, WarriorEventArgs e)
		{
			if (e == null || e.Warrior == null || e.Attack == null)
			{
				return;
			}

			if (e.Warrior.IsAlive)
			{
				Attack.DefenderInfo defenderInfo = e.Attack.GetDefender(_warriorID);
				if (defenderInfo != null && defenderInfo.Defense == DefenseType.Dodge)
				{
					Dodge();
				}
				else
				{
					if (defenderInfo != null && e.Attack.Type == AttackType.Melee)
					{
						var gotHit = defenderInfo.DamageAcquired > 0;
						var getHitSnd = e.Warrior.InitialStats.Gender == HeroCharacteristics.Gender.Male
							? "hero_get_hit"
							: "hero_get_hit_female";
						Audio.PlaySound(gotHit
							? getHitSnd
							: "hero_defense");
					}
					
					var spell = e.Attack.GetAttackerSpell(e.Flow.BattleInfo());
					if (spell == null || spell.Stats.Effect != SpellEffectType.Heal)
					{
						GetHit();
					}
				}
			}
			else
			{
				Die();
			}

			var job = Job.CreateDelayedSec(MELEE_HIT_DURATION, () =>
			{
				OnDefenseFinished(this, e);
			});
			GameMaster.Jobs.AddJob(job);
		}
	}
}
