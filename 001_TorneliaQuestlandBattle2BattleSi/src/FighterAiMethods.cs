/*
 * Converts AI names to FighterAi values, classifies them as player or human-controlled, and routes
 * a player's move choice to the matching AI class.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public static class FighterAiMethods
	{
		/// <summary>
		/// "mob_boss" and "mob_boss_challenge" both give mob_boss_challenge; null or any unlisted
		/// name falls back to mob_campaign.
		/// </summary>
		public static FighterAi Parse(string s)
		{
			string name = s;
			if (name != null)
			{
				if (name == "mob_boss")
				{
					return FighterAi.mob_boss_challenge;
				}
				if (name == "mob_boss_challenge")
				{
					return FighterAi.mob_boss_challenge;
				}
				if (name == "mob_boss_battle_event_warrior")
				{
					return FighterAi.mob_boss_battle_event_warrior;
				}
				if (name == "mob_boss_battle_event_mage")
				{
					return FighterAi.mob_boss_battle_event_mage;
				}
				if (name == "mob_campaign")
				{
					return FighterAi.mob_campaign;
				}
				if (name == "mob_campaign_boss")
				{
					return FighterAi.mob_campaign_boss;
				}
				if (name == "player_attacker")
				{
					return FighterAi.player_attacker;
				}
				if (name == "player_defender")
				{
					return FighterAi.player_defender;
				}
				if (name == "player_campaign")
				{
					return FighterAi.player_campaign;
				}
				if (name == "player_event_boss")
				{
					return FighterAi.player_event_boss;
				}
			}
			return FighterAi.mob_campaign;
		}

		public static bool IsPlayer(this FighterAi ai)
		{
			return ai == FighterAi.player_attacker || ai == FighterAi.player_campaign || ai == FighterAi.player_defender || ai == FighterAi.player_event_boss;
		}

		/// <summary>
		/// Same set as IsPlayer, minus player_defender.
		/// </summary>
		public static bool IsHumanControlled(this FighterAi ai)
		{
			return ai == FighterAi.player_attacker || ai == FighterAi.player_campaign || ai == FighterAi.player_event_boss;
		}

		/// <summary>
		/// Throws for non-player values. Otherwise it defaults to move code 16384 (the single
		/// top-row cell of column 0) and target 0, which stand when the chosen AI leaves them
		/// unchanged.
		/// </summary>
		public static void DeterminePlayerMove(this FighterAi ai, Fighter attacker, List<Fighter> defenders, out int moveCode, out int moveTarget)
		{
			if (!ai.IsPlayer())
			{
				throw new Exception("Trying to use player AI on mob");
			}
			// The AI call runs between StoreSeed and RestoreSeed on the same Rand that
			// GetAllPossibleActiveSkills draws from.
			attacker.Battle.Rand.StoreSeed();
			moveCode = 16384;
			moveTarget = 0;

			// Dispatch reads attacker.FighterAi rather than the ai argument; with no defenders,
			// every player type falls through to PvEAi.
			if (defenders.Count > 0 && attacker.FighterAi == FighterAi.player_defender)
			{
				PvPAi.GetMove(attacker, defenders[0], out moveCode);
			}
			else if (defenders.Count > 0 && attacker.FighterAi == FighterAi.player_event_boss)
			{
				PvpBattleEventBoss.GetMove(attacker, defenders[0], ref moveCode);
			}
			else
			{
				PvEAi.GetMove(attacker, defenders, ref moveCode, ref moveTarget);
			}
			attacker.Battle.Rand.RestoreSeed();
		}
	}
}
