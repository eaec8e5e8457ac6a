/*
 * Builds passive skills from parsed JSON entries and answers questions about them during battle.
 * The constructor splits the effect string into a name and parameters, creates the matching effect
 * object, and parses who triggers the skill and on what condition; Parse drives it once per entry.
 * GetDeactivateBuffFighters lists the fighters a level-type trigger applies to, and GetDescription
 * fills the text from the effect and the trigger parameter. The two *Used flags are the only state
 * that can change after construction.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public partial class PassiveSkill : SkillBase
	{
		private readonly string _name;
		private readonly string _desc;
		private readonly PassiveTrigger _trigger;
		private readonly PassiveSubject _triggeredBy;
		private readonly bool _isExecutedOnOwner;
		private readonly int _triggerParam;
		private readonly int _chance;
		private readonly EffectBase _effect;
		private readonly string _skillSource;


		public PassiveSubject TriggeredBy
		{
			get
			{
				return _triggeredBy;
			}
		}


		public bool IsExecutedOnOwner
		{
			get
			{
				return _isExecutedOnOwner;
			}
		}

		public EffectBase Effect
		{
			get
			{
				return _effect;
			}
		}


		public PassiveTrigger Trigger
		{
			get
			{
				return _trigger;
			}
		}

		
		public int TriggerParam
		{
			get
			{
				return _triggerParam;
			}
		}

		
		public int Chance
		{
			get
			{
				return _chance;
			}
		}

		private bool _selfResurrecionUsed;

		public bool SelfResurrecionUsed
		{
			get
			{
				return _selfResurrecionUsed;
			}
			set
			{
				_selfResurrecionUsed = value;
			}
		}


		private bool _onBattleBeginUsed;

		public bool OnBattleBeginUsed
		{
			get
			{
				return _onBattleBeginUsed;
			}
			set
			{
				_onBattleBeginUsed = value;
			}
		}

		public string SkillSource
		{
			get
			{
				return _skillSource;
			}
		}

		/// <summary>
		/// Every passive reports color 0.
		/// </summary>
		public override int Color
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Negates Id, so a passive's buff id has the opposite sign to its skill id.
		/// </summary>
		public override int BuffId
		{
			get
			{
				return -Id;
			}
		}

		public PassiveSkill(int id, int level, Fighter fighterOwner, string name, string desc, string effect, string by, int isExecutedOnOwner, string trigger, int triggerParam, int chance, int assetEffectId, string skillSource) : base(id, level, fighterOwner)
		{
			_name = name;
			_desc = desc;
			_chance = chance;
			_skillSource = skillSource;
			SelfResurrecionUsed = false;
			// Splitting on '=' requires exactly one separator: "hit=5" gives two parts, while
			// "hit" or "hit=a=b" throws.
			string[] parts = effect.Split(new char[]
			{
				'='
			});
			if (parts.Length != 2)
			{
				throw new Exception("Effect not in 'name=params' format");
			}
			string effectName = parts[0];
			string effectParams = parts[1];
			// Each effect receives this skill as its owner. An unknown name throws, so a skill is
			// never built without an effect.
			switch (effectName)
			{
			case "hit":
				_effect = new EffectHit(this, effectParams, assetEffectId, 0);
				break;
			case "heal":
				_effect = new EffectHeal(this, effectParams, assetEffectId);
				break;
			case "attribute":
				_effect = new EffectAttribute(this, effectParams, assetEffectId);
				break;
			case "resurrection":
				_effect = new EffectResurrection(this, effectParams, assetEffectId);
				break;
			case "stun":
				_effect = new EffectStun(this, effectParams, assetEffectId);
				break;
			case "ball":
				_effect = new EffectBall(this, effectParams, assetEffectId);
				break;
			case "activeboost":
				_effect = new EffectActiveBoost(this, effectParams, assetEffectId);
				break;
			case "chain":
				_effect = new EffectChain(this, effectParams, assetEffectId);
				break;
			case "shield_revive":
				_effect = new EffectShieldRevive(this, effectParams, assetEffectId);
				break;
			case "shield_alter":
				_effect = new EffectShieldAlter(this, effectParams, assetEffectId);
				break;
			case "remove_intensity":
				_effect = new EffectRemoveIntensity(this, effectParams, assetEffectId);
				break;
			default:
				throw new Exception("Unknown effect name @passive skill, got: " + effectName);
			}
			// Any exe_by value other than "friend" or "enemy" leaves the trigger subject as Self.
			_triggeredBy = PassiveSubject.Self;
			if (by == "friend")
			{
				_triggeredBy = PassiveSubject.Friend;
			}
			if (by == "enemy")
			{
				_triggeredBy = PassiveSubject.Enemy;
			}
			_isExecutedOnOwner = (isExecutedOnOwner == 1);
			_triggerParam = triggerParam;
			_trigger = PassiveTriggerMethods.Parse(trigger);
		}

		public override string ToString()
		{
			return "_id=" + Id + " " + _name;
		}

		/// <summary>
		/// A null input gives an empty list. Each item must be a Dictionary&lt;string, object&gt;,
		/// or the foreach cast throws. Every key except "src" (default empty) and "exe_own"
		/// (default 0) is required, and numeric fields go through int.Parse, so a missing key or
		/// non-numeric text throws and aborts the whole list.
		/// </summary>
		public static List<PassiveSkill> Parse(Fighter fighterOwner, IEnumerable<object> json)
		{
			List<PassiveSkill> list = new List<PassiveSkill>();
			
			if(json == null)
				return list;

			foreach (Dictionary<string, object> entry in json)
			{
				string source = "";
				if(entry.ContainsKey("src")){
					source = entry["src"].ToString();
				}
				list.Add(new PassiveSkill(int.Parse(entry["id"].ToString()), int.Parse(entry["lvl"].ToString()), fighterOwner, entry["name"].ToString(), entry["desc"].ToString(), entry["eff"].ToString(), entry["exe_by"].ToString(), entry.ContainsKey("exe_own") ? int.Parse(entry["exe_own"].ToString()) : 0, entry["trig"].ToString(), int.Parse(entry["trigp"].ToString()), int.Parse(entry["chance"].ToString()), int.Parse(entry["asset"].ToString()), source));
			}
			return list;
		}

		/// <summary>
		/// Returns null, not an empty list, for triggers outside IsLevelTrigger. When the effect
		/// targets the triggering fighter and one is given, only that fighter is returned.
		/// Otherwise Self gives the source, Friend every current-wave fighter on its team including
		/// itself, and Enemy every fighter on other teams.
		/// </summary>
		public List<Fighter> GetDeactivateBuffFighters(Fighter sourceFighter, Fighter triggeringFighter)
		{
			if (!PassiveTriggerMethods.IsLevelTrigger(_trigger))
			{
				return null;
			}
			List<Fighter> list = new List<Fighter>();
			if (triggeringFighter != null && Effect.PassiveTarget == PassiveTarget.TriggeringFighter)
			{
				list.Add(triggeringFighter);
				return list;
			}
			switch (_triggeredBy)
			{
			case PassiveSubject.Self:
				list.Add(sourceFighter);
				break;
			case PassiveSubject.Friend:
				foreach (Fighter friend in sourceFighter.Battle.GetAllFightersFromCurrentWave(true, 0))
				{
					if (friend.Team == sourceFighter.Team)
					{
						list.Add(friend);
					}
				}
				break;


			case PassiveSubject.Enemy:
				foreach (Fighter enemy in sourceFighter.Battle.GetAllFightersFromCurrentWave(true, 0))
				{
					if (enemy.Team != sourceFighter.Team)
					{
						list.Add(enemy);
					}
				}
				break;
			}
			return list;
		}

		public string GetDescription(bool forBattle = true, bool showIncrements = true)
		{
			string description = _desc;
			// The effect formats the text first, then #TRIGGER_PARAM# is replaced with the raw
			// trigger parameter.
			_effect.FormatDescription(forBattle, ref description, showIncrements);
			if (description.Contains("#TRIGGER_PARAM#"))
			{
				description = description.Replace("#TRIGGER_PARAM#", _triggerParam.ToString());
			}
			return description;
		}
	}
}
