/*
 * Reads a fighter's 7-column, 2-row spirit grid and lists the moves it allows, each as an int bit
 * mask. Bit 14-k marks the top-row cell of column k and bit 6-k the bottom-row cell, so 16384>>k
 * and 64>>k are single cells, and 24576>>k and 96>>k are horizontal pairs at columns k and k+1.
 * GetAllPossibleActiveSkills keys masks by color and size and draws one at random,
 * GetAllPossibleActiveSkillsNoReps keys skills by mask, FillMovePrediction turns masks into tree
 * nodes, and CalculateSpiritsConcentration scores how tightly one color is grouped.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public class AiHelpers
	{
		/// <summary>
		/// Returns -1 when a 2x2 block of the color exists. Otherwise it sums the Manhattan
		/// distance from each cell of the color to every same-colored cell in another column, then
		/// divides by the cell count. Same-column pairs add nothing, and each pair counts twice.
		/// Example: top-row cells at columns 0 and 2 only give (2+2)/2 = 2. Lower means more
		/// clustered.
		/// </summary>
		public static double CalculateSpiritsConcentration(int[,] spirits, int color)
		{
			int count = 0;
			double totalDistance = 0.0;
			for (int i = 0; i <= 1; i++)
			{
				for (int j = 0; j <= 6; j++)
				{
					// Because this test runs inside the cell loop, any 2x2 block returns -1
					// whatever distance has been summed so far.
					if (j <= 5 && spirits[j, 0] == color && spirits[j, 1] == color && spirits[j + 1, 0] == color && spirits[j + 1, 1] == color)
					{
						return -1.0;
					}
					if (spirits[j, i] == color)
					{
						count++;
						for (int k = 0; k <= 1; k++)
						{
							for (int l = 0; l <= 6; l++)
							{
								if (j != l || i != k)
								{
									if (spirits[l, k] == color)
									{
										double columnDistance = Math.Abs(j - l);
										double rowDistance = Math.Abs(i - k);
										if (j != l)
										{
											totalDistance += columnDistance + rowDistance;
										}
									}
								}
							}
						}
					}
				}
			}
			return Math.Max(0.0, totalDistance / Math.Max(1, count));
		}

		/// <summary>
		/// Returns one skill per color-and-size key (color*10 + spirits, so color 2 as a pair is 22
		/// and as a block is 24). When several masks share a key, the battle's Rand picks one and
		/// stores it in SpiritsMoveSelection.
		/// </summary>
		public static List<ActiveSkill> GetAllPossibleActiveSkills(Fighter attacker)
		{
			int[,] spirits = new int[7, 2];
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 7; j++)
				{
					spirits[j, i] = attacker.Spirits[j, i];
				}
			}
			Dictionary<int, List<int>> moves = new Dictionary<int, List<int>>();
			for (int k = 0; k <= 6; k++)
			{
				int color = spirits[k, 0];
				// A 2x2 block yields only the 4-spirit move here, and k++ skips column k+1, so
				// neither column adds singles or pairs.
				if (k <= 5 && spirits[k, 0] == color && spirits[k + 1, 0] == color && spirits[k, 1] == color && spirits[k + 1, 1] == color)
				{
					AddMove(ref moves, color * 10 + 4, (24576 >> k) + (96 >> k));
					k++;
				}
				else
				{
					if (k <= 5 && spirits[k, 0] == color && spirits[k + 1, 0] == color)
					{
						AddMove(ref moves, color * 10 + 2, 24576 >> k);
					}
					if (spirits[k, 0] == color && spirits[k, 1] == color)
					{
						AddMove(ref moves, color * 10 + 2, (16384 >> k) + (64 >> k));
					}
					AddMove(ref moves, color * 10 + 1, 16384 >> k);
					color = spirits[k, 1];
					if (k <= 5 && spirits[k, 1] == color && spirits[k + 1, 1] == color)
					{
						AddMove(ref moves, color * 10 + 2, 96 >> k);
					}
					AddMove(ref moves, color * 10 + 1, 64 >> k);
				}
			}
			List<ActiveSkill> list = new List<ActiveSkill>();
            foreach (KeyValuePair<int, List<int>> current in moves)
			{
				int color = current.Key / 10;
				int requiredSpirits = current.Key % 10;
				List<int> candidates = current.Value;
				int move = candidates[attacker.Battle.Rand.NextRange(0, candidates.Count - 1)];
				ActiveSkill skill = attacker.GetActiveSkillBySpirits(color, requiredSpirits);
				skill.SpiritsMoveSelection = move;
				list.Add(skill);
			}
			return list;
		}

		private static void AddMove(ref Dictionary<int, List<int>> moves, int code, int move)
		{
			if (!moves.ContainsKey(code))
			{
				moves[code] = new List<int>();
			}
			moves[code].Add(move);
		}

		/// <summary>
		/// Keys each skill by its mask, so every shape and position stays a separate entry;
		/// AddSkill uses Dictionary.Add, which throws if a mask repeats.
		/// </summary>
		public static Dictionary<int, ActiveSkill> GetAllPossibleActiveSkillsNoReps(Fighter attacker)
		{
			int[,] spirits = new int[7, 2];
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 7; j++)
				{
					spirits[j, i] = attacker.Spirits[j, i];
				}
			}
			Dictionary<int, ActiveSkill> skills = new Dictionary<int, ActiveSkill>();
			for (int k = 0; k <= 6; k++)
			{
				int color = spirits[k, 0];
				// There is no else here. After k++ the following checks run for column k+1 with
				// column k's top color, which the block guarantees it shares, so only column k's
				// own singles and pairs are left out.
				if (k <= 5 && spirits[k, 0] == color && spirits[k + 1, 0] == color && spirits[k, 1] == color && spirits[k + 1, 1] == color)
				{
					AddSkill(ref skills, attacker, (24576 >> k) + (96 >> k), color, 4);
					k++;
				}
				if (k <= 5 && spirits[k, 0] == color && spirits[k + 1, 0] == color)
				{
					AddSkill(ref skills, attacker, 24576 >> k, color, 2);
				}
				if (spirits[k, 0] == color && spirits[k, 1] == color)
				{
					AddSkill(ref skills, attacker, (16384 >> k) + (64 >> k), color, 2);
				}
				AddSkill(ref skills, attacker, 16384 >> k, color, 1);
				color = spirits[k, 1];
				if (k <= 5 && spirits[k, 1] == color && spirits[k + 1, 1] == color)
				{
					AddSkill(ref skills, attacker, 96 >> k, color, 2);
				}
				AddSkill(ref skills, attacker, 64 >> k, color, 1);
			}
			return skills;
		}

		private static void AddSkill(ref Dictionary<int, ActiveSkill> moves, Fighter fighter, int moveCode, int color, int count)
		{
			ActiveSkill activeSkillBySpirits = fighter.GetActiveSkillBySpirits(color, count);
			activeSkillBySpirits.SpiritsMoveSelection = moveCode;
			moves.Add(moveCode, activeSkillBySpirits);
		}

		/// <summary>
		/// Reads attacker.Spirits without copying and appends one child per mask at depth _lvl + 1,
		/// including both the 2x2 block and its component masks. node._list must be assigned
		/// beforehand, because the MovePrediction constructor leaves it null.
		/// </summary>
		public static void FillMovePrediction(Fighter attacker, ref MovePrediction node)
		{
			int[,] spirits = attacker.Spirits;
			int lvl = node._lvl + 1;
			for (int i = 0; i <= 6; i++)
			{
				int color = spirits[i, 0];
				if (i <= 5 && spirits[i, 0] == color && spirits[i + 1, 0] == color && spirits[i, 1] == color && spirits[i + 1, 1] == color)
				{
					node._list.Add(new MovePrediction(lvl, (24576 >> i) + (96 >> i)));
				}
				if (i <= 5 && spirits[i, 0] == color && spirits[i + 1, 0] == color)
				{
					node._list.Add(new MovePrediction(lvl, 24576 >> i));
				}
				if (spirits[i, 0] == color && spirits[i, 1] == color)
				{
					node._list.Add(new MovePrediction(lvl, (16384 >> i) + (64 >> i)));
				}
				node._list.Add(new MovePrediction(lvl, 16384 >> i));
				color = spirits[i, 1];
				if (i <= 5 && spirits[i, 1] == color && spirits[i + 1, 1] == color)
				{
					node._list.Add(new MovePrediction(lvl, 96 >> i));
				}
				node._list.Add(new MovePrediction(lvl, 64 >> i));
			}
		}
	}
}
