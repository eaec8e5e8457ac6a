/*
 * Sets only a target and never moveCode. Nothing happens unless flag bit 1 is set; bit 2 then
 * targets the defender with the highest AiAttackOrder above 0, keeping the first on ties.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public class PvCampaign
	{
		public static void GetMove(Fighter attacker, List<Fighter> defenders, ref int moveCode, ref int moveTarget)
		{
			int flags = attacker.Battle.Flags;
			if ((flags & 1) == 0)
			{
				return;
			}
			Fighter firstDefender = defenders[0];
			if ((flags & 2) > 0)
			{
				int highestOrder = 0;
                foreach (Fighter defender in defenders)
				{
					if (defender.AiAttackOrder > highestOrder)
					{
						highestOrder = defender.AiAttackOrder;
						moveTarget = defender.Position;
					}
				}
			}
		}
	}
}
