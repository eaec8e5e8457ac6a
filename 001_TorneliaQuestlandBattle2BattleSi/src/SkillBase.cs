/*
 * Abstract base for skills. It holds an id, level and owning fighter fixed at construction, and
 * leaves BuffId and Color to subclasses such as PassiveSkill.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public abstract class SkillBase
	{
		private readonly int _id;
		private readonly int _level;
		private readonly Fighter _fighterOwner;

		public int Id
		{
			get
			{
				return _id;
			}
		}

		public int Level
		{
			get
			{
				return _level;
			}
		}

		public Fighter FighterOwner
		{
			get
			{
				return _fighterOwner;
			}
		}

		public abstract int BuffId
		{
			get;
		}

		public abstract int Color
		{
			get;
		}

		protected SkillBase(int id, int level, Fighter fighterOwner)
		{
			_id = id;
			_level = level;
			_fighterOwner = fighterOwner;
		}
	}
}
