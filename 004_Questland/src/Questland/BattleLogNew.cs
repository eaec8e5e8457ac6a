/*
 * Turns battle attacks into battle-log UI entries. QLBattleLogProgressBarsLogic merges one wave's
 * attackers and defenders, puts the player's hero first, and fills parallel arrays with HP
 * fractions, HP texts, hover flags and warriors. QLBattleLogProgressBars then hands each slot of
 * those arrays to a child QLBattleLogProgressBar and sizes itself. The other MonoBehaviours show
 * attack text slots, wave headers with turn and star slots, and a drag handle that resizes a
 * scroll area; all avatar loads go through BattleLogNewLogic.GetCachedAvatar with callbacks that
 * first check the component still exists. EnemySpellBehaviour attaches spell positioning objects
 * to the attacker that HandleSpellUsed stored, so its hooks rely on that field having been set.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Questland;
using Random = UnityEngine.Random;
using TMPro;
using Zenject;

/// <summary>
/// Plain data holder: Set fills the public arrays, all indexed alike, and a view such as
/// QLBattleLogProgressBars reads them afterwards.
/// </summary>
public class QLBattleLogProgressBarsLogic {
    public bool Agreagte;

    public bool IsPlayer;

    public bool ShowTurns;

    public int Turns;

    /// <summary>
    /// One entry per warrior slot, in the order Set builds: the player's hero first when found,
    /// then the remaining attackers and defenders of the wave.
    /// </summary>
    public bool[] ShowHover;

    public float[] HPCurrentValues;
    public float[] HPHealValues;
    public float[] HPDamageValues;
    public string[] HealthTexts;

    public IWarriorModel[] Warriors;

    /// <summary>
    /// Returns early and leaves every array untouched when battleInfo or attack is null. The heroID
    /// argument is only a fallback: a player warrior found in the wave replaces it.
    /// </summary>
    public void Set(List<int> lastAttackers, BattleInfo battleInfo, IAttackModel lastAttack, IAttackModel attack, bool showTurns, bool agregate, int turn, int heroID) {
        if(battleInfo == null || attack == null) {
            return;
        }

        // Attackers come first, then defenders, so slot order after the hero follows that split.
        List<IWarriorModel> warriors = battleInfo.GetAttackersInWave(attack.Wave).ToList();
        warriors.AddRange(battleInfo.GetDefendersInWave(attack.Wave));
        // Only the first player warrior is taken out. It is then fetched again by id and inserted
        // at slot 0.
        for(int i = 0; i < warriors.Count; i++) {
            if(!warriors[i].IsPlayer) {
                continue;
            }
            heroID = warriors[i].InitialStats.ID;
            warriors.RemoveAt(i);
            break;
        }

        // With no player warrior in the wave, the caller's heroID decides which warrior, if any,
        // goes first.
        IWarriorModel playerWarrior = battleInfo.GetWarrior(heroID);
        if(playerWarrior != null) {
            warriors.Insert(0, playerWarrior);
        }

        // Arrays are sized after the hero insert, so their length equals the final warrior count
        // that SetBars indexes into.
        ShowHover = new bool[warriors.Count];
        HPCurrentValues = new float[warriors.Count];
        HPHealValues = new float[warriors.Count];
        HPDamageValues = new float[warriors.Count];
        HealthTexts = new string[warriors.Count];
        Warriors = new IWarriorModel[warriors.Count];

        ShowTurns = showTurns;
        // The background colour later depends on this: it follows the side of the current attack's
        // attacker, not the hero.
        IsPlayer = battleInfo.GetAttacker(attack).IsPlayer;

        this.Agreagte = agregate;

        // Must run after the arrays are allocated above, since SetBars writes into them by index.
        SetProgressBars(lastAttackers, warriors, lastAttack, attack, agregate, battleInfo.IsPvP());
        SetTurns(warriors, showTurns, turn);
    }

    private void SetProgressBars(List<int> lastAttackers, List<IWarriorModel> warriors, IAttackModel lastAttack, IAttackModel attack, bool agregate, bool isPvp) {
        for(int i = 0; i < warriors.Count; i++) {
            int id = warriors[i].InitialStats.ID;
            // When agregate is false or there is no previous attack, both "last" infos are null
            // and only the current attack shapes the bars.
            DefenderInfo lastDefender = agregate && lastAttack != null ? lastAttack.GetDefender(id) : null;
            AttackerInfo lastAttacker = agregate && lastAttack != null ? lastAttack.GetAttacker() : null;
            DefenderInfo defender = attack.GetDefender(id);
            AttackerInfo attacker = attack.GetAttacker();

            SetBars(lastAttackers, lastDefender, lastAttacker, attacker, defender, warriors[i], isPvp, i);
        }
    }

    /// <summary>
    /// Turns keeps its old value when turns are hidden or no listed warrior is alive.
    /// </summary>
    private void SetTurns(List<IWarriorModel> warrioirs, bool showTurns, int turn) {
        if(showTurns == false) {
            return;
        }

        int aliveWarrios = 0;
        for(int i = 0; i < warrioirs.Count; i++) {
            aliveWarrios += warrioirs[i].IsAlive ? 1 : 0;
        }

        if(aliveWarrios == 0) {
            return;
        }

        Turns = turn;
    }

    /// <summary>
    /// Picks the HP source in fixed priority: current attacker, current defender, last attacker,
    /// last defender, and finally the warrior's live HPCurrent.
    /// </summary>
    private void SetBars(List<int> lastAttackers, DefenderInfo lastDefender, AttackerInfo lastAttacker, AttackerInfo attacker, DefenderInfo defender, IWarriorModel warrior, bool isPvp, int index) {
        if(warrior == null) {
            return;
        }

        bool isAttacker = attacker != null && attacker.StatsAfterAttack.ID == warrior.InitialStats.ID;
        bool isDefender = defender != null && defender.StatsAfterAttack.ID == warrior.InitialStats.ID;
        bool isLastAttacker = lastAttacker != null && lastAttacker.StatsAfterAttack.ID == warrior.InitialStats.ID;
        bool isLastDefender = lastDefender != null && lastDefender.StatsAfterAttack.ID == warrior.InitialStats.ID;

        // HP before the attack is stored as a percentage, so it is rebuilt from HPMax: for example
        // 40 percent of an HPMax of 2000 gives 800.
        float currentHPBeforeAttack = isAttacker ? attacker.HPBeforeAttackPct(warrior) / 100f * warrior.InitialStats.HPMax :
                                      isDefender ? defender.HPBeforeAttackPct(warrior) / 100f * warrior.InitialStats.HPMax :
                                      isLastAttacker ? lastAttacker.HPBeforeAttackPct(warrior) / 100f * warrior.InitialStats.HPMax :
                                      isLastDefender ? lastDefender.HPBeforeAttackPct(warrior) / 100f * warrior.InitialStats.HPMax :
                                      warrior.HPCurrent;

        long currentHPAfterAttack = isAttacker ? attacker.HPAfterAttack :
                                    isDefender ? defender.HPAfterAttack :
                                    isLastAttacker ? lastAttacker.HPAfterAttack :
                                    isLastDefender ? lastDefender.HPAfterAttack :
                                    warrior.HPCurrent;

        long hpMax = warrior.InitialStats.HPMax;

        // Guards the array write. A warrior list longer than the arrays cannot occur here, since
        // both come from the same count.
        if(index >= HealthTexts.Length) {
            return;
        }

        // Negative HP after the attack is shown as "0" instead of a negative number.
        HealthTexts[index] = currentHPAfterAttack >= 0 ? StringFormatter.StatNumber(currentHPAfterAttack, false) : "0";
        // Hover marks enemy slots that took no part in this attack, the previous one or any listed
        // recent attack. A null lastAttackers turns hover off for every slot.
        ShowHover[index] = !warrior.IsPlayer
                           && !isAttacker
                           && !isDefender
                           && !isLastAttacker
                           && !isLastDefender
                           && lastAttackers != null
                           && !lastAttackers.Contains(warrior.InitialStats.ID);
        Warriors[index] = warrior;

        // Healing case: the current bar sits at the pre-heal fraction and the heal bar at the new
        // one. With before 800, after 1200 and max 2000, that gives current 0.4, heal 0.6 and
        // damage 0. The damage case mirrors this: before 1200 and after 800 give current 0.4 and
        // damage 0.6. With hpMax at 0 no branch runs, so the slot keeps the zeros from allocation.
        if(currentHPAfterAttack > currentHPBeforeAttack && hpMax > 0) {
            UpdateProgressBars(currentHPBeforeAttack / hpMax, (float) currentHPAfterAttack / hpMax, 0, index);
        } else if(currentHPBeforeAttack > currentHPAfterAttack && hpMax > 0) {
            UpdateProgressBars((float) currentHPAfterAttack / hpMax, 0, currentHPBeforeAttack / hpMax, index);
        } else if(GMath.AlmostEquals(currentHPBeforeAttack, currentHPAfterAttack, float.Epsilon) && hpMax > 0) {
            UpdateProgressBars((float) currentHPAfterAttack / hpMax, 0, 0, index);
        }
    }

    private void UpdateProgressBars(float currentHP, float restoredHP, float lostHP, int index) {
        HPCurrentValues[index] = currentHP;
        HPHealValues[index] = restoredHP;
        HPDamageValues[index] = lostHP;
    }
}

namespace Questland {
    /// <summary>
    /// One line of attack text in the log, with the acting warrior's avatar and a background
    /// coloured by side.
    /// </summary>
    public class QLBattleLogAttackSlot : MonoBehaviour {
        [SerializeField] private Image _bgImage;
        [SerializeField] private RawImage _avatar;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private RectTransform _rect;

        [SerializeField] private Color _enemyBGColor;
        [SerializeField] private Color _playerBGColor;

        const float SIZE_PER_LINE = 30;

        public void Set(string text, int lines, bool isPlayer, IWarriorModel warrior) {
            _text.text = text;

            // The avatar may arrive after this slot is destroyed, so the callback checks both the
            // component and the image before assigning.
            BattleLogNewLogic.GetCachedAvatar(warrior, texture => {
                if (this == null || this.Destroyed()) return;

                if (_avatar == null) return;

                _avatar.texture = texture;
            }, this);

            _bgImage.color = isPlayer ? _playerBGColor : _enemyBGColor;
            UpdateSize(lines);
        }

        /// <summary>
        /// Two lines or fewer keep the prefab height. Any larger count adds exactly one
        /// SIZE_PER_LINE to the current height: from 60 it gives 90 whether lines is 3 or 6.
        /// </summary>
        private void UpdateSize(int lines) {
            if(lines <= 2) {
                return;
            }

            if(_rect == null) {
                return;
            }

            float size = _rect.sizeDelta.y;
            size += SIZE_PER_LINE;
            _rect.SetUIHeight(size);
        }
    }

    /// <summary>
    /// Dragging resizes the _extend rect vertically, so dragging up by 20 units makes it 20 units
    /// shorter.
    /// </summary>
    public class QLBattleLogDragBehaviour : MonoBehaviour, IDragHandler {
        [SerializeField] private RectTransform _extend;
        [SerializeField] private ScrollRect _scroll;

        public void OnDrag(PointerEventData eventData) {
            bool inertia = _scroll.inertia;
            ScrollRect.MovementType movement = _scroll.movementType;

            // During the forced layout pass, inertia is off and movement is clamped so content
            // cannot overshoot. The user's settings are put back right after.
            _scroll.inertia = false;
            _scroll.movementType = ScrollRect.MovementType.Clamped;
            _extend.SetUIHeight(_extend.sizeDelta.y - eventData.delta.y);
            _scroll.SetLayoutVertical();
            _scroll.inertia = inertia;
            _scroll.movementType = movement;
        }
    }

    public class QLBattleLogProgressBar : MonoBehaviour {
        [SerializeField] private QLProgressBar _barHPCurrent;
        [SerializeField] private QLProgressBar _barHPBeforeAttack;
        [SerializeField] private QLProgressBar _barHPAfterHeal;
        [SerializeField] private TextMeshProUGUI _textHealth;
        [SerializeField] private RawImage _avatar;
        [SerializeField] private Image _hover;

        /// <summary>
        /// Parameter names differ from the bars they feed: hpAfter drives the heal bar and hpDamage
        /// drives the before-attack bar.
        /// </summary>
        public void Set(string hpText, float hpCurrent, float hpAfter, float hpDamage, bool showHover, IWarriorModel warriorModel, Color hoverColor) {
            _textHealth.text = hpText;
            _barHPCurrent.Value = hpCurrent;
            _barHPAfterHeal.Value = hpAfter;
            _barHPBeforeAttack.Value = hpDamage;

            BattleLogNewLogic.GetCachedAvatar(warriorModel, texture => {
                if (this == null || this.Destroyed()) return;

                if (_avatar == null) return;

                _avatar.texture = texture;
            }, this);

            SetupHover(showHover, hoverColor);
        }

        private void SetupHover(bool activate, Color hoverColor) {
            // Color is a struct, so setting alpha here tints the hover at 75 percent opacity
            // without changing the caller's colour.
            hoverColor.a = 0.75f;
            _hover.color = hoverColor;
            _hover.gameObject.SetActive(activate);
        }
    }


    public class QLBattleLogProgressBars : MonoBehaviour
    {
        [SerializeField] private QLBattleLogProgressBar[] _bars;
        [SerializeField] private Color _enemyBGColor;
        [SerializeField] private Color _playerBGColor;
        [SerializeField] private Image _bgImage;
        [SerializeField] private Transform _turnParent;
        [SerializeField] private GameObject _turnTemplate;
        [SerializeField] private RectTransform _rect;

        const float SIZE_MIN_Y = 70;
        const float SIZE_PER_LINE = 40;
        const float SIZE_TURNS = 15;

        /// <summary>
        /// Slot count follows hpTexts: bars past its length are hidden. The other arrays are read
        /// at the same indexes, so they must be at least as long.
        /// </summary>
        public void Set(string[] hpTexts, float[] hpCurrent, float[] hpHeal, float[] hpDamage, bool isPlayer, bool[] showHover, bool showTurns, IWarriorModel[] warriorModels) {
            SetupBackground(isPlayer);
            for(var index = 0; index < _bars.Length; index++) {
                if(index >= hpTexts.Length) {
                    _bars[index].gameObject.SetActive(false);
                    continue;
                }

                // SetupBackground has already run, so each hover is tinted with the side colour
                // just chosen.
                _bars[index].Set(hpTexts[index], hpCurrent[index], hpHeal[index], hpDamage[index], showHover[index], warriorModels[index], _bgImage.color);
            }

            SetSize(showTurns);
        }

        /// <summary>
        /// The first two bars are covered by SIZE_MIN_Y, and each further active bar adds
        /// SIZE_PER_LINE. With four active bars and turns hidden, the height is 70 + 40 + 40 - 15 =
        /// 135.
        /// </summary>
        private void SetSize(bool showTurns) {
            float size = SIZE_MIN_Y;
            for(var i = 2; i < _bars.Length; i++) {
                size += _bars[i].gameObject.activeSelf ? SIZE_PER_LINE : 0;
            }
            if(!showTurns) {
                size -= SIZE_TURNS;
            }
            _rect.SetUIHeight(size);
        }

        private void SetupBackground(bool isPlayer) {
            _bgImage.color = isPlayer ? _playerBGColor : _enemyBGColor;
        }
    }

    public class QLBattleLogTurnSlot : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI _roundCount;
        [SerializeField] private GameObject _starsParent;
        [SerializeField] private List<GameObject> _activeStars;

        /// <summary>
        /// Stars are hidden on the first turn and when the star count did not change. Otherwise the
        /// first activeStars stars are shown: with 2 active out of 3, stars 0 and 1 are on and star
        /// 2 is off.
        /// </summary>
        public void Set(int turns, int activeStars, int starsBefore) {
            _roundCount.text = Lexicon.GetByTextTag("I_PVP_ROUND", turns);
            SetupStars(turns, activeStars, starsBefore);
        }

        private void SetupStars(int turns, int activeStars, int starsBefore) {
            if(turns <= 1) {
                _starsParent.Deactivate();
                return;
            }

            if(activeStars == starsBefore) {
                _starsParent.Deactivate();
                return;
            }

            _starsParent.Activate();
            for(int i = 0, count = _activeStars.Count; i < count; i++) {
                if(activeStars >= (i + 1)) {
                    _activeStars[i].Activate();
                } else {
                    _activeStars[i].Deactivate();
                }
            }
        }
    }
}

public class QLBattleLogWave : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI _wave;
    [SerializeField] private TextMeshProUGUI[] _names;
    [SerializeField] private RawImage[] _avatars;
    [SerializeField] private Transform _turnParent;
    [SerializeField] private GameObject _turnTemplate;

    public void Set(string text, int turn, bool showTurn, string[] names, int activeStars, int starsBefore, IWarriorModel[] warriorModels) {
        _wave.text = text;
        SetWarriors(names, warriorModels);

        if(showTurn) {
            SetTurns(turn, activeStars, starsBefore);
        }
    }

    /// <summary>
    /// Each call creates a new turn slot under _turnParent at its local origin. A template without
    /// QLBattleLogTurnSlot is left in place but not activated.
    /// </summary>
    private void SetTurns(int turn, int activeStars, int starsBefore) {
        GameObject slot = Instantiate(_turnTemplate, _turnParent, false);
        if(slot == null) {
            return;
        }

        slot.transform.localPosition = Vector3.zero;

        QLBattleLogTurnSlot turnSlot = slot.GetComponent<QLBattleLogTurnSlot>();
        if(turnSlot == null) {
            return;
        }

        turnSlot.Set(turn, activeStars, starsBefore);
        slot.Activate();
    }

    /// <summary>
    /// The length of names decides how many entries are shown; the parent of each unused name label
    /// is hidden. warriorModels is read at the same indexes, so it needs at least as many entries.
    /// </summary>
    private void SetWarriors(string[] names, IWarriorModel[] warriorModels) {
        for(int i = 0; i < _names.Length; i++) {
            if(i >= names.Length) {
                _names[i].transform.parent.gameObject.SetActive(false);
                continue;
            }

            // The loop index is copied so each avatar callback writes to its own image, not the
            // last value of i.
            int index = i;
            BattleLogNewLogic.GetCachedAvatar(warriorModels[i], texture => {
                if (this == null || this.Destroyed()) return;

                if (_avatars == null || _avatars[index] == null) return;

                _avatars[index].texture = texture;
            }, this);
            _names[i].text = names[i];
        }
    }
}

namespace Questland {
    public class EnemyHeroBehaviour : MonoBehaviour {
        [SerializeField] private MeshRenderer _meshRenderer;

        /// <summary>
        /// Writes through sharedMaterial, so every renderer using that material shows the new
        /// texture.
        /// </summary>
        public void SetupTexture(RenderTexture texture) {
            _meshRenderer.sharedMaterial.mainTexture = texture;
            _meshRenderer.gameObject.Activate();
        }
    }

    public class EnemySpellBehaviour : SpellBehaviour {
        private WarriorCustomData _attackerData;

        /// <summary>
        /// Always returns null. It parents the positioning object under the stored attacker, resets
        /// its local scale and rotation, moves it to the attacker's hit marker and turns it toward
        /// EnemyData.
        /// </summary>
        protected override SpellBehaviourHelper SetAccordingToPositionObject(SpellEventArgs spellArgs, PassiveEventArgs passiveArgs, bool isPassiveSpell) {
            if (PositioningObject == null) {
                return null;
            }

            if (EnemyData == null) {
                Log.Message(MessageType.Warning, "spell positioning, but no enemy game object");
                return null;
            }

            PositioningObject.parent = _attackerData.GameObject.transform;
            PositioningObject.localScale = Vector3.one;
            PositioningObject.localEulerAngles = Vector3.zero;
            PositioningObject.position = _attackerData.HitMarkerPosition();
            PositioningObject.LookAt(EnemyData.GameObject.transform);

            return null;
        }

        protected override void SetAccordingToCamera() {
            if (CameraPositioningObject == null) {
                return;
            }

            CameraPositioningObject.parent = _attackerData.GameObject.transform;
            CameraPositioningObject.localScale = Vector3.one;
            CameraPositioningObject.localEulerAngles = Vector3.zero;
            CameraPositioningObject.localPosition = Vector3.zero;
        }

        protected override void SetFromParticleTemplate() {
            if (CameraParticlesTemplate == null) {
                return;
            }

            // Camera particles are spawned as a child of the attacker at its local origin with no
            // rotation, so they follow the attacker.
            var camParticles = Instantiate(CameraParticlesTemplate, _attackerData.GameObject.transform);
            if (camParticles == null) {
                return;
            }

            camParticles.transform.localPosition = Vector3.zero;
            camParticles.transform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// The attacker's custom data is stored before the base call runs. If CustomData is not a
        /// WarriorCustomData the field becomes null; if e or its attacker is null, the previous
        /// value stays.
        /// </summary>
        public override void HandleSpellUsed(object sender, SpellEventArgs e) {
            if (e != null && e.Attacker != null) {
                _attackerData = e.Attacker.CustomData as WarriorCustomData;
            }

            base.HandleSpellUsed(sender, e);
        }
    }
}
