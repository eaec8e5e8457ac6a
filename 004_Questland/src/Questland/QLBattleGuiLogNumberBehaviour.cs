/*
 * Fills one floating combat number for one participant of an attack, then drifts it each frame by
 * an offset given in SetDamage. Melee attacks show the damage with a critical label or a defense
 * label or block icon. Spell and wait attacks show damage or heal in spell or heal colors with the
 * spell name. When no spell is found, the name falls back to the attacker's first healing passive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLBattleGuiLogNumberBehaviour : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _value;
        [SerializeField] TextMeshProUGUI _singleCritical;
        [SerializeField] TextMeshProUGUI _spellCritical;
        [SerializeField] TextMeshProUGUI _spellName;
        [SerializeField] TextMeshProUGUI _singleSpellName;
        [SerializeField] TextMeshProUGUI _blockText;
        [SerializeField] GameObject _blockIcon;
        [SerializeField] Color _normalColor;
        [SerializeField] Color _critColor;
        [SerializeField] Color _spellColor;
        [SerializeField] Color _healColor;

        /// <summary>
        /// The localized defense name goes into this format, with a leading space and a trailing
        /// exclamation mark.
        /// </summary>
        const string DEFENCE_FORMAT = " {0}!";

        Vector3 _offset = new Vector3(0, 0, 0);

        public void SetDamage(BattleInfo battleInfo, IAttackModel attack, ParticipantInfo participant, Vector3 showOffset)
        {
            // The offset is stored before the null checks, so the object still drifts even when
            // SetDamage returns early and leaves the labels unchanged.
            _offset = showOffset;
            if (battleInfo == null || attack == null || participant == null)
                return;

            var attackerInfo = attack.GetAttacker();
            if (attackerInfo == null)
                return;

            var defenderInfo = participant as DefenderInfo;
            // Participants that aren't DefenderInfo get an empty value. Only a spell or wait heal
            // can fill it later.
            _value.text = (defenderInfo != null) ? StringFormatter.StatNumber(defenderInfo.DamageAcquired) : string.Empty;
            // Critical color applies only to a critical hit that dealt damage above zero. A
            // critical zero-damage hit uses the normal color.
            _value.color = defenderInfo != null && defenderInfo.IsCritical && defenderInfo.DamageAcquired > 0 ? _critColor : _normalColor;

            switch (attack.Type)
            {
                case AttackType.Melee:
                    {
                        if (defenderInfo == null)
                            return;

                        _singleCritical.gameObject.ChangeActive(defenderInfo.IsCritical);
                        _singleCritical.text = Lexicon.GetByTextTag("I_PVP_CRITICAL_HIT");

                        _spellCritical.gameObject.Deactivate();

                        _spellName.gameObject.Deactivate();
                        _singleSpellName.gameObject.Deactivate();
                        _blockIcon.Deactivate();
                        _blockText.gameObject.Deactivate();
                        // A non-normal defense shows its name as text. Otherwise, zero damage
                        // shows the block icon, and a normal hit shows neither.
                        if (defenderInfo.Defense != DefenseType.Normal)
                        {
                            _blockText.gameObject.Activate();
                            _blockText.text = string.Format(DEFENCE_FORMAT, Lexicon.GetDefence(defenderInfo.Defense));
                        }
                        else if (defenderInfo.DamageAcquired == 0)
                        {
                            _blockIcon.Activate();
                        }

                        break;
                    }

                case AttackType.Spell:
                case AttackType.Wait:
                    {
                        IWarriorModel attackingWarrior = battleInfo.GetAttacker(attack);
                        // The spell is looked up by the ID the attacker used. A wait attack, or an
                        // ID with no spell, gives null here.
                        ISpellModel spell = attackingWarrior != null ? attackingWarrior.GetSpell(attackerInfo.UsedAttackID) : null;
                        string spellName = spell == null ? string.Empty : spell.Stats.Name;
                        // With no spell, the name comes from the first HealPct or HealVal passive
                        // found, scanned in list order. If there is none, the name stays empty.
                        if (spell == null && attackingWarrior != null)
                        {
                            var passives = attackingWarrior.GetAllPassiveEffects();
                            if (passives != null)
                            {
                                for (int i = 0; i < passives.Count; i++)
                                {
                                    var passive = passives[i];
                                    if (passive.Stats.Effect == PassiveEffectType.HealPct ||
                                        passive.Stats.Effect == PassiveEffectType.HealVal)
                                    {
                                        spellName = passive.Stats.Name;
                                        break;
                                    }
                                }
                            }
                        }
                        // A heal is either a heal spell or any positive heal amount. The heal is
                        // floored for display, so 12.9 is shown as 12 and replaces the damage
                        // text.
                        bool isHeal = (spell != null && spell.Stats.Effect == SpellEffectType.Heal) || attackerInfo.Heal > 0;
                        if (isHeal)
                        {
                            _value.text = StringFormatter.StatNumber(Mathf.FloorToInt(attackerInfo.Heal));
                        }
                        _value.color = isHeal ? _healColor : _spellColor;
                        _spellName.color = isHeal ? _healColor : _spellColor;
                        _singleSpellName.color = isHeal ? _healColor : _spellColor;

                        _singleCritical.gameObject.Deactivate();
                        // The critical label and the spell name show together only for a critical
                        // defender hit by a found spell. The single spell name covers exactly
                        // every other case, so exactly one name label is visible.
                        _spellCritical.gameObject.ChangeActive(defenderInfo != null && defenderInfo.IsCritical && spell != null);
                        _spellName.gameObject.ChangeActive(defenderInfo != null && defenderInfo.IsCritical && spell != null);
                        _spellName.text = spellName;

                        _singleSpellName.gameObject.ChangeActive(defenderInfo == null || !defenderInfo.IsCritical || spell == null);
                        _singleSpellName.text = spellName;
                        _blockText.gameObject.Deactivate();
                        _blockIcon.Deactivate();
                        break;
                    }
            }

        }

        /// <summary>
        /// The offset is added once per frame with no time scaling, so the drift speed follows the
        /// frame rate.
        /// </summary>
        void LateUpdate()
        {
            this.transform.localPosition += this._offset;
        }
    }
}
