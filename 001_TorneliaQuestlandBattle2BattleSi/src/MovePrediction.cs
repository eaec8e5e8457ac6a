/*
 * Move-tree node holding a move mask, its depth and child nodes in _list, which the constructor
 * leaves null.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public class MovePrediction
	{
		public int _code;

		public int _lvl;

		public List<MovePrediction> _list;

		public Fighter _attacker;

		public Fighter _defender;

		public Fighter _defHp;

		public Fighter _defShield;

		public MovePrediction(int lvl, int code)
		{
			_code = code;
			_lvl = lvl;
		}
	}
}
