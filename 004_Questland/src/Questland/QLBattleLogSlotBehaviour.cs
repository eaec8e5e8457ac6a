/*
 * Builds one rich-text battle log entry (avatar plus colored text lines) for a UI slot from battle
 * data: an attack, a heal, an activated, active or fading passive. Each public Set method checks
 * its inputs, calls InitialSetup to reset the avatar, the line count and the shared StringBuilder,
 * adds formatted lines through Append, and finishes with LayoutSetup. LayoutSetup sizes the layout
 * from the line count, pushes the text, activates the object and reports whether any text was
 * produced. Localized format strings are built on first use and cached in static fields shared by
 * every instance. Avatars load asynchronously, and each callback checks for destroyed objects
 * before writing the texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Text;
using Tornelia.Questland.MVC;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Stone.Extensions;

namespace Questland
{
public class QLBattleLogSlotBehaviour : MonoBehaviour
{
	[SerializeField]
	private RawImage _avatar = default(RawImage);

	[SerializeField]
	private TextMeshProUGUI _text = default(TextMeshProUGUI);

	/// <summary>
	/// Preferred height with no lines; LayoutSetup adds _heightAdditionalLine for each appended
	/// line, so with the defaults two lines give 20 + 2 * 10 = 40.
	/// </summary>
	[SerializeField]
	private int _heightInitial = 20;

	[SerializeField]
	private int _heightAdditionalLine = 10;

	[SerializeField]
	private LayoutElement _layout = default(LayoutElement);

	[SerializeField]
	private Texture2D _defaultAvatar = default(Texture2D);

	/// <summary>lines added during output</summary>
	private int _lines = 0;

	#region FORMATTING
	// color constants
	private const string COLOR_ATTACK = "#D43524FF"; //red
	/// <summary>
	/// Colors are RGBA hex values used inside TextMeshPro color tags; defence and crit share the
	/// same value.
	/// </summary>
	private const string COLOR_HEAL = "#95FB1CFF"; //green
	private const string COLOR_DEFENSE = "#FFD800FF"; //yellow
	private const string COLOR_CRIT = "#FFD800FF"; //yellow
	private const string COLOR_PASSIVE = "#22C3D9FF"; //cyan

	// formatting strings
	private const string SINGLE_TARGET = "{0} {1} {2} ({3}%) {4}";
	/// <summary>
	/// Placeholders are the target name, its HP percent and the defence text from
	/// Lexicon.GetDefence.
	/// </summary>
	private const string TARGET_DEFENSE = "{0} ({1}%) <color=" + COLOR_DEFENSE + ">{2}</color>";
	private const string PASSIVE_EFFECT = "{0} ({1}%) {2}";
	private const string PASSIVE_VALUE = "<color=" + COLOR_PASSIVE + ">{0}</color>";

	// localized texts
	private static string _meleeFormat;
	/// <summary>
	/// Filled on first call of the matching Get method below; nothing in this class clears them, so
	/// the text read from Lexicon at first use is kept for the rest of the run.
	/// </summary>
	private static string _spellFormat;
	private static string _healFormat;
	private static string _critText;
	private static string _targetDamageFormat;
	private static string _targetHealsFormat;
	private static string _multiTarget;
	private static string _isDead;
	private static string _passiveActivated;
	private static string _passiveFades;

	private static string GetMeleeFormat()
	{
		// Has no placeholder, so SetAttack's melee path uses it as is; it is then passed as an
		// argument to SINGLE_TARGET, so braces in the looked-up text are not parsed as format
		// items.
		return _meleeFormat ?? (_meleeFormat = "<color=" + COLOR_ATTACK + ">" + Lexicon.GetByTextTag("T_ATTACK") + "</color> HITS");
	}

	private static string GetSpellFormat()
	{
		return _spellFormat ?? (_spellFormat = "<color=" + COLOR_ATTACK + ">{0}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_HITS"));
	}

	private static string GetHealFormat()
	{
		return _healFormat ?? (_healFormat = "<color=" + COLOR_HEAL + ">{0}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_HEALS"));
	}

	private static string GetCritText()
	{
		return _critText ?? (_critText = "<color=" + COLOR_CRIT + ">[" + Lexicon.GetByTextTag("I_BATTLE_LOG_CRIT") + "]</color>");
	}

	private static string GetTargetDamageFormat()
	{
		// Placeholders: {0} target name, {1} HP percent after the hit, {2} damage taken, {3}
		// damage before defence, {4} amount removed by defence; with 100 initial and 70 acquired
		// the line reads "-70 … [100 … - 30 …]".
		return _targetDamageFormat ?? (_targetDamageFormat = "{0} ({1}%) <color=" + COLOR_ATTACK + ">-{2} " + Lexicon.GetStatAbbreviation(GearItem.StatType.Health) + "</color> [{3} " + Lexicon.GetByTextTag("I_DMG") + " - {4} " + Lexicon.GetStatAbbreviation(GearItem.StatType.Defence) + "]");
	}

	private static string GetTargetHealsFormat()
	{
		return _targetHealsFormat ?? (_targetHealsFormat = "{0} ({1}%) <color=" + COLOR_HEAL + ">+{2} " + Lexicon.GetStatAbbreviation(GearItem.StatType.Health) + "</color>");
	}

	private static string GetMultiTarget()
	{
		// {0} is the attack icon, {1} the already formatted spell or heal text.
		return _multiTarget ?? (_multiTarget = "{0} {1} " + Lexicon.GetByTextTag("I_BATTLE_LOG_TARGET_ALL"));
	}

	private static string GetIsDeadFormat()
	{
		return _isDead ?? (_isDead = "<color=" + COLOR_ATTACK + ">" + Lexicon.GetByTextTag("I_BATTLE_LOG_IS_DEAD") + "</color>");
	}

	private static string GetPassiveActivated()
	{
		// {0} icon, {1} passive name, {2} affected warrior name, {3} that warrior's HP percent.
		return _passiveActivated ?? (_passiveActivated = "{0} <color=" + COLOR_PASSIVE + ">{1}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_PASSIVE_AFFECTS") + " {2} ({3}%)");
	}

	private static string GetPassiveFadesFormat()
	{
		return _passiveFades ?? (_passiveFades = "{0} <color=" + COLOR_PASSIVE + ">{1}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_PASSIVE_FADES"));
	}

	/// <summary>
	///   Stringbuilder
	/// </summary>
	private readonly StringBuilder _output = new StringBuilder();
	#endregion // FORMATTING

	#region DISPLAY INPUT PARAMS
	/// <summary>
	/// Sets the attack.
	/// </summary>
	/// <param name="battleInfo">Battle info.</param>
	/// <param name="attack">Attack.</param>
	public bool SetAttack(BattleInfo battleInfo, IAttackModel attack)
	{
		// Returns true only if some text was produced. On null input or an unknown attacker it
		// returns before InitialSetup, leaving the slot's previous content and visibility as they
		// were.
		if (battleInfo == null || attack == null)
		{
			return false;
		}

		// attacker -> myself
		IWarriorModel warrior = battleInfo.GetAttacker(attack);
		if(warrior == null)
		{
			return false;
		}

		// Must run before any Append, because it clears the buffer and line count left from the
		// last entry.
		InitialSetup(battleInfo, warrior);

		//case: one attack against one or more targets
		if (attack.Type == AttackType.Melee)
        {
			// Attack types other than Melee and Spell append nothing, so LayoutSetup still shows
			// the slot but returns false; the same happens when a spell attack has no spell.
			AddSingleTargetAttackLog(battleInfo, attack);
		}
		//case: one spell cast against one or more targets
		else if (attack.Type == AttackType.Spell)
		{
			ISpellModel spell = attack.GetAttackerSpell(battleInfo);
			if(spell != null)
			{
				// AllEnemies spells get a header line plus lines for every defender; any other
				// target type reports only the first defender.
				if(spell.Stats.Target == SpellTargetType.AllEnemies)
	            {
	                AddMultiTargetAttackLog(battleInfo, attack);
	            }
				else
	            {
	                AddSingleTargetAttackLog(battleInfo, attack);
	            }
			}
		}

		return LayoutSetup();
	}

	/// <summary>
	/// Sets the passive info (string) for output.
	/// </summary>
	/// <param name="battleInfo">Battle info.</param>
	/// <param name="passive">Passive.</param>
	///  <param name="warrorID">Warror ID the passive should be applied to.</param>
	public bool SetPassive(BattleInfo battleInfo, IPassiveEffectModel passive, int warrorID)
	{
		// The passive is reported against the warrior given by warrorID, not against the attacker.
		if (battleInfo == null || passive == null)
		{
			return false;
		}

		IWarriorModel warrior = battleInfo.GetWarrior(warrorID);
		if(warrior == null)
		{
			return false;
		}

		InitialSetup(battleInfo, warrior);
		// Adds two lines: the activation line and the effect line.
		AddActivatedPassives(battleInfo, passive, warrior);
		return LayoutSetup();
	}

	/// <summary>
	/// Sets all the persistent passive info (string) for output.
	/// </summary>
	/// <param name="battleInfo">Battle info.</param>
	public bool SetPersistentPassives(BattleInfo battleInfo, IWarriorModel warrior)
	{
		if (battleInfo == null)
		{
			return false;
		}

		if(warrior == null)
		{
			return false;
		}

		// Lists every non-null passive in the warrior's PassivesActive, two lines each, so a
		// warrior with none yields an empty slot and false.
		InitialSetup(battleInfo, warrior);
		AddActivePassives(battleInfo, warrior);
		return LayoutSetup();
	}

	/// <summary>
	/// Sets the heal information (string) for output.
	/// </summary>
	public bool SetHeal(BattleInfo battleInfo, IAttackModel attack)
	{
		if (battleInfo == null || attack == null)
		{
			return false;
		}

		AttackerInfo attacker = attack.GetAttacker();
		if(attacker == null)
		{
			return false;
		}


		IWarriorModel warrior = battleInfo.GetWarrior(attacker.ID);
		if(warrior == null)
		{
			return false;
		}

		// get spell instance (currently needed to distinguish direct heal from heal by passive activation)
		ISpellModel spell = attack.Type == AttackType.Spell ? attack.GetAttackerSpell(battleInfo) : null;

		// in case the heal comes from a spell, then substract the spell's value from heal to get the amount only healed by passive
		int healValueSpell = 0;
		// Example: attacker.Heal of 150 from a heal spell of value 100 logs 50 healed by passives;
		// a Heal of 100 gives 0, and the method returns false before touching the slot.
		if(spell != null
		   && spell.Stats.Effect == SpellEffectType.Heal)
		{
			// The cast truncates any fractional spell value before the subtraction.
			healValueSpell = (int)spell.Stats.Value;
		}

		long healAmount = attacker.Heal - healValueSpell;
		if(healAmount <= 0)
		{
			return false;
		}

		InitialSetup(battleInfo, warrior);
		// The percent is the healed warrior's HP after the attack, rounded to two decimals.
		Append(GetTargetHealsFormat(), warrior.InitialStats.Name, StringFormatter.Round(attacker.HPAfterAttackPct(warrior), 2), healAmount);
		return LayoutSetup();
	}

	/// <summary>
	/// Sets the deactivated passive (string) to output (when buffs fade).
	/// </summary>
	/// <param name="battleInfo">Battle info.</param>
	/// <param name="warriorID">Warrior ID.</param>
	/// <param name="passiveID">Passive ID.</param>
	public bool SetDeactivatedPassive(BattleInfo battleInfo, int warriorID, int passiveID)
	{
		if (battleInfo == null)
		{
			return false;
		}

		// The passive is looked up in the battle by ID, so an ID unknown to this battle yields
		// false with the slot unchanged.
		IPassiveEffectModel passive = battleInfo.GetPassiveEffect(passiveID);
		if(passive == null)
		{
			return false;
		}

		IWarriorModel warrior = battleInfo.GetWarrior(warriorID);
		if(warrior == null)
		{
			return false;
		}

		InitialSetup(battleInfo, warrior);
		Append(GetPassiveFadesFormat(), passive.GetIcon(COLOR_PASSIVE), passive.Stats.Name);
		return LayoutSetup();
	}
	#endregion // DISPLAY INPUT PARAMS

	#region SETUP OUTPUT PARAMS
	/// <summary>
	/// Melee and spell attacks always qualify; other attack types qualify only when the attacker
	/// healed or activated at least one passive.
	/// </summary>
	public static bool ShouldShowAttackInfo(IAttackModel attack)
	{
		return attack.Type == AttackType.Melee || attack.Type == AttackType.Spell || attack.GetAttacker().Heal > 0 || attack.GetAttacker().PassivesActivated.Count > 0;
	}

	/// <summary>
	/// Resets the avatar first, then clears the line count and buffer so the next Appends start a
	/// fresh entry.
	/// </summary>
	private void InitialSetup(BattleInfo battleInfo, IWarriorModel warrior)
	{
		SetupAvatar(battleInfo, warrior);
		_lines = 0;
		_output.Length = 0;
	}

	/// <summary>
	/// The buffer length is read before clearing so the result still shows whether text was
	/// written; the object is activated even when the text is empty.
	/// </summary>
	private bool LayoutSetup()
	{
		_layout.preferredHeight = _heightInitial + (_lines * _heightAdditionalLine);
		_text.text = _output.ToString();
		var outputLength = _output.Length;
		_output.Length = 0;

		this.gameObject.Activate();
		return outputLength > 0;
	}

	/// <summary>
	/// A null format adds neither text nor height; every other call adds one line break and one
	/// counted line.
	/// </summary>
	private void Append(string format, params object[] args)
	{
		if(format == null)
		{
			return;
		}

		_output.AppendFormat(format, args);
		_output.AppendLine();
		_lines++;
	}
	#endregion // SETUP OUTPUT PARAMS

	#region OUTPUT ATTACK
	/// <summary>
	/// First line: icon, action text, target name, the target's HP percent before the hit and an
	/// optional crit tag. A second block follows for either the self-heal or the defender result.
	/// </summary>
	private void AddSingleTargetAttackLog(BattleInfo battleInfo, IAttackModel attack)
	{
		AttackerInfo attacker = attack.GetAttacker();
		IWarriorModel warriorAttacker = battleInfo.GetAttacker(attack);
		if(warriorAttacker == null)
		{
			return;
		}

		DefenderInfo defenderInfo = attack.GetFirstDefender();
		if(defenderInfo == null)
		{
			return;
		}

		IWarriorModel warrior = battleInfo.GetWarrior(defenderInfo.ID);
		if(warrior == null)
		{
			return;
		}

		ISpellModel spell = null;
		if(attack.Type == AttackType.Spell)
		{
			// The spell is looked up on the attacking warrior by the attack ID it used; if none is
			// found the line falls back to the melee icon and text.
			spell = warriorAttacker.GetSpell(attacker.UsedAttackID);
		}

		// Heal spells use the heal wording and spells otherwise use the hit wording; both are
		// formatted with the spell name, while melee uses its fixed text.
		string infoText = spell != null
						? string.Format(spell.Stats.Effect == SpellEffectType.Heal ? GetHealFormat() : GetSpellFormat(), spell.Stats.Name)
						: GetMeleeFormat();

		Append(SINGLE_TARGET, GetAttackIcon(spell), /* melee or spell, unless heal*/ infoText, warrior.InitialStats.Name, StringFormatter.Round(defenderInfo.HPBeforeAttackPct(warrior), 2), defenderInfo.IsCritical ? GetCritText() : string.Empty);

		// in case of self-heal add heal on second line
		if(spell != null
		   && spell.Stats.Effect == SpellEffectType.Heal
		   && spell.Stats.Target == SpellTargetType.Self)
		{
			// For a self-heal only the attacker's heal and post-attack HP are logged; no defender
			// damage or death line is added.
			Append(GetTargetHealsFormat(), warriorAttacker.InitialStats.Name, StringFormatter.Round(attacker.HPAfterAttackPct(warriorAttacker), 2), attacker.Heal);
		}
		else
		{
			AddDefenderInfo(battleInfo, warrior, defenderInfo);
		}
	}

	private void AddDefenderInfo(BattleInfo battleInfo, IWarriorModel defender, DefenderInfo defenderInfo)
	{
		// A nonzero Defense shows the defence text instead of the damage breakdown.
		if(defenderInfo.Defense != 0)
		{
			Append(TARGET_DEFENSE, defender.InitialStats.Name, StringFormatter.Round(defenderInfo.HPAfterAttackPct(defender), 2), Lexicon.GetDefence(defenderInfo.Defense));
		}
		else
		{
			// The last argument is the damage removed by defence, e.g. 100 initial minus 70
			// acquired gives 30.
			Append(GetTargetDamageFormat(), defender.InitialStats.Name, StringFormatter.Round(defenderInfo.HPAfterAttackPct(defender), 2), defenderInfo.DamageAcquired, defenderInfo.DamageInitial, defenderInfo.DamageInitial - defenderInfo.DamageAcquired);
		}

		// Runs after either line, so a killed defender gets an extra death line.
		AddDefenderDied(battleInfo, defenderInfo);
	}

	/// <summary>
	/// No spell means a melee icon in attack color; heal spells get the heal icon and color, other
	/// spells the spell icon in attack color.
	/// </summary>
	private static string GetAttackIcon(ISpellModel spell)
	{
		if (spell == null)
		{
			return QLTextIconGetter.GetIconString(QLBattleLogIconType.Attack, COLOR_ATTACK);
		}

		return spell.Stats.Effect == SpellEffectType.Heal ? QLTextIconGetter.GetIconString(QLBattleLogIconType.Heal, COLOR_HEAL) : QLTextIconGetter.GetIconString(QLBattleLogIconType.Spell, COLOR_ATTACK);
	}

	private void AddMultiTargetAttackLog(BattleInfo battleInfo, IAttackModel attack)
    {
		if(battleInfo == null || attack == null)
        {
			return;
        }

		ISpellModel spell = attack.GetAttackerSpell(battleInfo);
		IWarriorModel warriorAttacker = battleInfo.GetAttacker(attack);
		// Repeats SetAttack's target check so the method adds nothing when called for a spell that
		// does not hit all enemies.
		if(warriorAttacker == null || spell == null || spell.Stats.Target != SpellTargetType.AllEnemies)
        {
			return;
        }

		// Header line for the whole cast; the per-defender result lines follow.
		Append(GetMultiTarget(), GetAttackIcon(spell), string.Format(spell.Stats.Effect == SpellEffectType.Heal ? GetHealFormat() : GetSpellFormat(), spell.Stats.Name));

		List<DefenderInfo> defenders = attack.GetAllDefenders();
        // Defenders whose warrior can't be found are skipped.
        for (int defenderIndex = 0; defenderIndex < defenders.Count; ++defenderIndex)
        {
			DefenderInfo defenderInfo = defenders[defenderIndex];
			IWarriorModel warriorDefender = battleInfo.GetWarrior(defenderInfo.ID);
			if(warriorDefender == null)
			{
				continue;
			}
			AddDefenderInfo(battleInfo, warriorDefender, defenderInfo);
		}
	}

	/// <summary>
	/// The name comes from the battle's passive with the same ID and is left empty if the battle
	/// has none. HP percent is current over max times 100, clamped at 0: 30 of 120 HP gives 25.
	/// </summary>
	private void AddActivatedPassives(BattleInfo battleInfo, IPassiveEffectModel passive, IWarriorModel warrior)
	{
		if(battleInfo == null || passive == null || warrior == null)
		{
			return;
		}

		IPassiveEffectModel battlePassive = battleInfo.GetPassiveEffect(passive.Stats.ID);
		if(battlePassive != null)
		{
			Append(GetPassiveActivated(), passive.GetIcon(COLOR_PASSIVE), battlePassive.Stats.Name, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2));
		}
		else
		{
			Append(GetPassiveActivated(), passive.GetIcon(COLOR_PASSIVE), string.Empty, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2));
		}

		// Add passive effect:
		Append(PASSIVE_EFFECT, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2), GetPassiveEffect(passive));
	}

	/// <summary>
	/// Same two-line output as AddActivatedPassives, repeated for each passive the warrior holds.
	/// </summary>
	private void AddActivePassives(BattleInfo battleInfo, IWarriorModel warrior)
	{
		if(battleInfo == null || warrior == null)
		{
			return;
		}

		var passives = warrior.InitialStats.PassivesActive.Values;
        foreach (var passive in passives)
        {
            if (passive == null)
            {
                continue;
            }

			IPassiveEffectModel battlePassive = battleInfo.GetPassiveEffect(passive.Stats.ID);
			if(battlePassive != null)
			{
				Append(GetPassiveActivated(), passive.GetIcon(COLOR_PASSIVE), battlePassive.Stats.Name, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2));
			}
			else
			{
				Append(GetPassiveActivated(), passive.GetIcon(COLOR_PASSIVE), string.Empty, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2));
			}

			// Add passive effect:
			Append(PASSIVE_EFFECT, warrior.InitialStats.Name, StringFormatter.Round(Mathf.Max(0f, 100f * ((float)warrior.HPCurrent / warrior.InitialStats.HPMax)), 2), GetPassiveEffect(passive));
		}
	}

	private void AddDefenderDied(BattleInfo battleInfo, DefenderInfo defenderInfo)
	{
		if(battleInfo == null || defenderInfo == null)
		{
			return;
		}

		IWarriorModel warrior = battleInfo.GetWarrior(defenderInfo.ID);
		if(warrior == null)
		{
			return;
		}

		// A defender counts as dead once its HP percent after the attack is 0 or below.
		if (defenderInfo.HPAfterAttackPct(warrior) > 0)
		{
			return;
		}

		Append(GetIsDeadFormat(), warrior.InitialStats.Name);
	}
	#endregion // OUTPUT ATTACK

	#region OUTPUT SETUP
	/// <summary>
	/// Resets to the default texture before the asynchronous load, so a reused slot does not show
	/// the previous warrior's avatar while the new one loads.
	/// </summary>
	private void SetupAvatar(BattleInfo battleInfo, IWarriorModel warrior)
	{
		// avoid spots, like Raid Results, where this can be destroyed yet still raise calls
		if (this == null ||
			this.Destroyed() ||
			this._avatar == null)
		{
			return;
		}

		// reset
		this._avatar.texture = this._defaultAvatar;

		if (warrior == null ||
			battleInfo == null)
		{
			return;
		}

		// hero profile avatar texture
		if(warrior.InitialStats.AI == WarriorAI.PlayerCampaign
		   || warrior.InitialStats.AI == WarriorAI.PlayerAttacker
		   || warrior.InitialStats.AI == WarriorAI.PlayerDefender)
		{
			// Negative warrior IDs are looked up by their absolute value.
			int heroID = Mathf.Abs(warrior.InitialStats.ID);
			// The avatar request starts only inside the hero profile callback, so both loads
			// complete before the texture changes.
			GameMaster.World.HeroProfiles.Get(heroID, (HeroProfile profile) =>
			{
				HeroAvatarGetter.GetAvatar(heroID, (Texture2D avatar) => {
					// avoid spots, like Raid Results, where this can be destroyed yet still raise calls
					if (this.transform == null ||
						this.gameObject == null ||
						this._avatar == null ||
						this._avatar.gameObject == null ||
						this._avatar.Destroyed())
					{
						return;
					}

					// Reached only when the slot and its avatar image still exist at callback
					// time.
					this._avatar.texture = avatar;
				}, this);
			}, false);
		}
		// enemy texture
		else
		{
			// Non-player warriors get their avatar from the resource loader, guarded by the same
			// destroyed-object check.
			ResourceLoader.GetEnemyAvatar (warrior, (Texture2D textureAvatar) => {
				// avoid spots, like Raid Results, where this can be destroyed yet still raise calls
				if (this.transform == null ||
					this.gameObject == null ||
					this._avatar == null ||
					this._avatar.gameObject == null ||
					this._avatar.Destroyed())
				{
					return;
				}

				this._avatar.texture = textureAvatar;
			});
		}
	}
	#endregion // OUTPUT SETUP

	#region OUTPUT PASSIVES
	/// <summary>
	/// Effect types without a case fall through to an empty string, which is still wrapped in the
	/// passive color tag. All cases except revive pass the passive's value to the text lookup.
	/// </summary>
	private static string GetPassiveEffect(IPassiveEffectModel passive)
	{
		if(passive == null)
		{
			return string.Empty;
		}

		string passiveEffect = string.Empty;
		switch (passive.Stats.Effect)
		{
			case PassiveEffectType.DodgePct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_DODGE_CHANGE", passive.Stats.Value);
				break;

			case PassiveEffectType.HealPct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_HP_PCT", passive.Stats.Value);
				break;

			case PassiveEffectType.HealVal:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_HP", passive.Stats.Value);
				break;

			case PassiveEffectType.DamagePct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_DMG_PCT", passive.Stats.Value);
				break;

			case PassiveEffectType.ActiveSkillsValuePct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_SKILL_PCT", passive.Stats.Value);
				break;

			case PassiveEffectType.AOECritPct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_AOE_CRIT_PCT", passive.Stats.Value);
				break;

			case PassiveEffectType.ReviveOnceWithHealthPct:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_REVIVE");
				break;

			case PassiveEffectType.ProlongWait:
				passiveEffect = Lexicon.GetByTextTag("I_PASSIVE_EFFECT_PROLONG_WAIT", passive.Stats.Value);
				break;

			default:
				break;
		}

		return string.Format(PASSIVE_VALUE, passiveEffect);
	}
	#endregion // OUTPUT PASSIVES
}
}
