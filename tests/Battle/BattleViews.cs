using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;

namespace GameTests.Battle
{
	/// <summary>
	/// Battle screen views that record what they are told and end each animation at once.
	/// </summary>
	public class BattleViews : IAttackView, ISpellView, IPassivesNotificationView
	{
		public readonly List<IAttackModel> AttacksPerformed = new List<IAttackModel>();
		public readonly List<IAttackModel> AttacksHit = new List<IAttackModel>();
		public readonly List<IAttackModel> Spells = new List<IAttackModel>();
		public readonly List<string> Passives = new List<string>();
		/// <summary>
		/// How many passives the warrior held when a passive was shown.
		/// </summary>
		public readonly List<int> PassivesHeld = new List<int>();
		public readonly List<string> Defenses = new List<string>();
		public readonly List<Controller> Controllers = new List<Controller>();

		public event EventHandler<SpellEventArgs> OnSpellHit = delegate { };
		public event EventHandler<SpellEventArgs> OnSpellFinished = delegate { };
		public event EventHandler<PassiveEventArgs> OnEffectFinished = delegate { };

		public void Connect(BattleFlow flow)
		{
			Controllers.Add(new AttackListenerController(flow, this));
			Controllers.Add(new AllSkillsController(flow, this));
			Controllers.Add(new PassiveNotificationController(flow, this));
			foreach (var warrior in flow.BattleInfo().GetAllWarriors())
			{
				var view = new WarriorView(this);
				Controllers.Add(new WarriorListenerController(warrior, view));
				Controllers.Add(new WarriorActionController(warrior, view));
			}
		}

		public void ConnectLog(BattleFlow flow)
		{
			Controllers.Add(new AttackListenerController(flow, this));
			Controllers.Add(new PassiveNotificationController(flow, this));
		}

		public void Clear()
		{
		}

		public void HandleAttackPerforming(object sender, AttackEventArgs e)
		{
			AttacksPerformed.Add(e.Attack);
		}

		public void HandleAttackHit(object sender, AttackEventArgs e)
		{
			AttacksHit.Add(e.Attack);
		}

		public void HandleSpellUsed(object sender, SpellEventArgs e)
		{
			Spells.Add(e.Attack);
			e.HandleAttackHit();
			e.HandleAttackFinished();
		}

		public void HandlePassiveActivated(object sender, PassiveEventArgs args)
		{
			Passives.Add("+" + args.Warrior.InitialStats.ID + ":" + args.Passive.Stats.Buff);
			PassivesHeld.Add(args.Warrior.PassivesActive.Length);
			OnEffectFinished(this, args);
		}

		public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
		{
			Passives.Add("-" + args.Warrior.InitialStats.ID + ":" + args.Passive.Stats.Buff);
			PassivesHeld.Add(args.Warrior.PassivesActive.Length);
			OnEffectFinished(this, args);
		}

		/// <summary>
		/// One warrior's body: melee attacks hit and end at once (spells are played by the spell
		/// view), and every defence ends at once.
		/// </summary>
		private class WarriorView : IWarriorListenerView, IWarriorActionView
		{
			private readonly BattleViews _views;

			public WarriorView(BattleViews views)
			{
				_views = views;
			}

			public event EventHandler<WarriorEventArgs> OnAttackHit = delegate { };
			public event EventHandler<WarriorEventArgs> OnAttackFinished = delegate { };
			public event EventHandler<WarriorEventArgs> OnDefenseFinished = delegate { };

			public void Clear()
			{
			}

			public void HandleInit(object sender, WarriorEventArgs e)
			{
			}

			public void HandleAttack(object sender, WarriorEventArgs e)
			{
				if (e.Attack.Type == AttackType.Spell)
				{
					return;
				}
				OnAttackHit(this, e);
				OnAttackFinished(this, e);
			}

			public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
			{
			}

			public void HandleDefense(object sender, WarriorEventArgs e)
			{
				_views.Defenses.Add(e.Warrior.InitialStats.ID + ":" + e.Warrior.HPCurrent);
				OnDefenseFinished(this, e);
			}
		}
	}
}
