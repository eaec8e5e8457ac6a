/*
 * Shows the coming battle turns as a row of slots, each listing the warriors in attack order and
 * the spell each is predicted to cast. A refresh happens on battle begin, on moving to the next
 * enemy, on each player decision and on each Info attack hit. GenerateAttackLog builds the
 * prediction and RefreshView lays the slots out left to right. When the first turn has moved on
 * since the last refresh, the old first turn is kept at the front and the row slides left by its
 * width. OnAnimationFinished then rotates that slot to the back, and refreshes are ignored while
 * the slide runs.
 */
using System.Collections.Generic;

using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

using Tornelia.Stone;
using Tornelia.Stone.Resources;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.Battle.Buff;
using Tornelia.Questland.MVC;

namespace Questland
{
	public class QLBattleGuiAttackOrderBehaviour : QLBattleGuiBehaviour, Tornelia.Questland.MVC.IAttackView
	{
		#region Nested

		/// <summary>
		/// One predicted action: which warrior acts in which absolute turn, the spell expected then
		/// (see GetNextSpellID for the -1 and 0 meanings), and whether the warrior was alive when
		/// the prediction was made.
		/// </summary>
		public class AttackLog
		{
			public int Turn;
			public IWarriorModel Warrior;
			public int SpellID;
			public bool WarriorIsAlive;
		}

		#endregion

		#region Variables

		[SerializeField] private QLAttackOrderSlotBehaviour _template;
		[SerializeField] private RectTransform _slotsParent;
		private readonly List<QLAttackOrderSlotBehaviour> _slots = new List<QLAttackOrderSlotBehaviour>();
		private BattleFlow _flow;
		/// <summary>
		/// Number of future turns predicted per refresh, so the row normally holds this many slots,
		/// plus one while sliding.
		/// </summary>
		private const int TURNS_GENERATED = 8;
		/// <summary>
		/// Turn list that was first at the last refresh; comparing its Turn with the new first turn
		/// tells whether the battle advanced.
		/// </summary>
		private List<AttackLog> _prev;
		/// <summary>
		/// Non-null only while the slide tween runs; RefreshView returns early while it is set.
		/// </summary>
		private TweenBase _animation;

		#endregion

		#region Methods

		protected override void Awake ()
		{
			ListenToEvents (GameEventType.BattleBegin, GameEventType.BattleEnded, GameEventType.BattleMoveToNextEnemy);
			base.Awake ();
		}

		protected override void OnDisable ()
		{
			// Unsubscribe and reset the row position so a later enable does not start mid-slide or
			// with a stale handler.
			if (_flow != null)
			{
				_flow.OnPlayerDecision -= PlayerDecision;
			}
			TweensManager.RemoveAnimation (_animation);
			_animation = null;
			_slotsParent.anchoredPosition = Vector2.zero;
			base.OnDisable ();
		}

		protected override void OnGameEvent (GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.BattleBegin:
					if (gameEvent.Parameter is BattleBeginEventParam)
					{
						BattleBeginEventParam param = (BattleBeginEventParam)gameEvent.Parameter;

						_flow = param.BattleFlow;
						_flow.OnPlayerDecision += PlayerDecision;
						RefreshView();
					}
					break;

				case GameEventType.BattleEnded:
					gameObject.Deactivate();
					break;

				case GameEventType.BattleMoveToNextEnemy:
					RefreshView ();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		private void PlayerDecision ()
		{	
			RefreshView ();
		}

		/// <summary>
		/// Returns one list per turn, TURNS_GENERATED long, each listing every attacker and
		/// defender of the current wave, the first team's side placed first; returns null before
		/// BattleBegin or without warrior data.
		/// </summary>
		private List<List<AttackLog>> GenerateAttackLog ()
		{
			if (_flow == null)
			{
				return null;
			}

			BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
			List<IWarriorModel> attackers = battleInfo.GetAllAttackers ();
			IWarriorModel[] defenders = battleInfo.GetDefendersInWave (_flow.CurrentWave);
			if (attackers == null || defenders == null)
			{
				GLog.Warning ("not enough warrior data to generate attack log");
				return null;
			}

			List<IWarriorModel> ordered = new List<IWarriorModel> ();
			if (battleInfo.Config.FirstTeam == SideType.Player)
			{
				ordered.AddRange (attackers);
				ordered.AddRange (defenders);
			}
			else
			{
				ordered.AddRange (defenders);
				ordered.AddRange (attackers);
			}
				
			int turns = _flow.Turns;
			List<List<AttackLog>> log = new List<List<AttackLog>> ();
			for (int t = 0; t < TURNS_GENERATED; t++)
			{
				List<AttackLog> turnAttacks = new List<AttackLog> ();
				log.Add (turnAttacks);
				for (int w = 0; w < ordered.Count; w++)
				{
					IWarriorModel warrior = ordered [w];
					// Turn is absolute (current turn count plus offset t), which RefreshView uses
					// to detect that the battle moved on.
					turnAttacks.Add (new AttackLog ()
					{
						Turn = turns + t,
						Warrior = warrior,
						SpellID = GetNextSpellID (warrior, t),
						WarriorIsAlive = warrior.IsAlive
					});
				}
			}
			return log;
		}

		public void PrintAttackLog ()
		{
			List<List<AttackLog>> log = GenerateAttackLog ();
			if (log == null)
			{
				return;
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			for (int t = 0; t < log.Count; t++)
			{
				List<AttackLog> turnAttacks = log [t];
				int turn = turnAttacks.Count > 0 ? turnAttacks [0].Turn : -1;
				sb.AppendLine ("------------ TURN: " + turn);
				for (int a = 0; a < turnAttacks.Count; a++)
				{
					AttackLog attack = turnAttacks [a];
					// Player entries (-1) are printed before the alive check, so a dead player
					// still shows as a bare ID.
					if (attack.SpellID == -1)
					{
						sb.AppendFormat ("{0}\n", attack.Warrior.InitialStats.ID);
					}
					else if (attack.WarriorIsAlive)
					{
						sb.AppendFormat ("{0} -> {1}\n", attack.Warrior.InitialStats.ID, attack.SpellID > 0 ? attack.SpellID.ToString () : "pass");
					}
					else
					{
						sb.AppendFormat ("{0} -> DEAD\n", attack.Warrior.InitialStats.ID);
					}
				}
			}
			GLog.Info (sb);
		}

		// returns 0 .. no spell, -1 .. player spell
		private static int GetNextSpellID (IWarriorModel warrior, int inNextTurnsCount)
		{
			if (warrior == null)
			{
				return 0;
			}
			if (warrior.IsPlayer)
			{
				return -1;
			}

			int spell1 = GetCastedSpellID (warrior, 0, inNextTurnsCount);
			int spell2 = GetCastedSpellID (warrior, 1, inNextTurnsCount);
			return spell2 > 0 ? spell2 : spell1;
		}

		/// <summary>
		/// Predicts whether a spell fires inNextTurnsCount turns from now. Example for spell 0:
		/// WaitTimeLeft 3 gives 2, so offset 2 reaches 0 and casts. With Wait 3, offset 5 gives -3,
		/// and -3 % 3 == 0 casts again, so it repeats every Wait turns. Spell 1 uses WaitTimeLeft2
		/// without the -1. A missing spell or warrior returns 0.
		/// </summary>
		public static int GetCastedSpellID (IWarriorModel warrior, int spellIndex, int inNextTurnsCount)
		{
			if (warrior == null)
			{
				return 0;
			}
			ISpellModel[] spells = warrior.GetAllSpells ();
			Spell.InitialStats spell = spells != null && spells.Length > spellIndex && spells[spellIndex] != null ? spells[spellIndex].Stats : null;
			if (spell == null)
			{
				return 0;
			}

			int waitTimeLeft = spellIndex == 0 ? warrior.WaitTimeLeft - 1 : warrior.WaitTimeLeft2;
			// A negative wait means no countdown is running, so the spell's full wait period is
			// assumed.
			if (waitTimeLeft < 0)
			{
				waitTimeLeft = spell.Wait - 1;
			}
			waitTimeLeft -= inNextTurnsCount;
			if (waitTimeLeft == 0)
			{
				return spell.ID;
			}
			if (waitTimeLeft < 0 && waitTimeLeft % spell.Wait == 0)
			{
				return spell.ID;
			}
			return 0;
		}

		private void RefreshView ()
		{
			if (_animation != null)
			{
				return;
			}

			List<List<AttackLog>> log = GenerateAttackLog ();
			if (log == null)
			{
				return;
			}
			float offset = 0;
			bool animate = false;
			if (log.Count > 0)
			{
				List<AttackLog> first = log [0];
				// Only a strictly later first turn triggers the slide, so refreshes within the
				// same turn just redraw in place.
				if (_prev != null && _prev.Count > 0 && first.Count > 0 && _prev [0].Turn < first [0].Turn)
				{
					log.Insert (0, _prev);
					animate = true;
				}
				_prev = first;
			}

			float widthToMove = 0;
			for (int t = 0; t < log.Count; t++)
			{
				// Slots are created lazily and reused on later refreshes. Only slot 0 is set up as
				// the current turn.
				if (_slots.Count <= t)
				{
					_slots.Add (Instantiate (_template, _slotsParent));
				}
				QLAttackOrderSlotBehaviour slot = _slots [t];
				slot.Setup (log [t], t == 0);
				slot.transform.localPosition = new Vector3 (offset, 0, 0);

				offset += slot.GetWidth ();

				// The slide distance is the width of the prepended old turn, so after sliding the
				// new current turn sits at the left edge.
				if (animate && t == 0)
				{
					widthToMove = offset;
				}	
				slot.gameObject.Activate ();
			}

			if (!animate)
			{
				return;
			}

			_animation = new TweenAnchoredPosition (_slotsParent, _slotsParent.anchoredPosition, new Vector2 (-widthToMove, 0))
			{
				UnscaledTime = false,
				Creator = this,
				Time = 1f,
				OnFinish = OnAnimationFinished,
				Easing = TweenEasing.CreateSimple (EasingType.EaseInOut, 4f)
			};
			_animation.Play ();
		}

		/// <summary>
		/// Resets the parent position and moves the old first slot to the end, so the row looks the
		/// same without the offset. Positions are then recomputed from the slot widths.
		/// </summary>
		private void OnAnimationFinished ()
		{
			_animation = null;
			_slotsParent.anchoredPosition = Vector2.zero;
			// With one slot or none there is nothing to rotate.
			if (_slots.Count <= 1)
			{
				return;
			}

			QLAttackOrderSlotBehaviour slot = _slots[0];
			slot.MakeNextTurn ();
			_slots.RemoveAt (0);
			_slots.Add (slot);
			_slots[0].MakeCurrentTurn ();
			float offset = 0;
			for (int t = 0; t < _slots.Count; t++)
			{
				QLAttackOrderSlotBehaviour s = _slots [t];
				s.transform.localPosition = new Vector3 (offset, 0, 0);
				offset += s.GetWidth ();
			}
		}

		#endregion

		#region IView

		public void Clear ()
		{
		}

		#endregion

		#region IAttackView

		public void HandleAttackPerforming (object sender, AttackEventArgs e)
		{
		}

		public void HandleAttackHit (object sender, AttackEventArgs e)
		{
			// Only Info attacks refresh here; other attacks are covered by the battle events and
			// player decisions.
			if (e.Attack.Type == AttackType.Info)
			{
				RefreshView ();
			}
		}

		#endregion
	}
}
