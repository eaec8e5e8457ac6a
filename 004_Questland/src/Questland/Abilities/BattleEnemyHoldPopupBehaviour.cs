/*
 * Shows an enemy's details in a popup while the player holds a touch on that enemy in battle. Show
 * stores the warrior model from its parameter and fills the level and name, the skill slots, the
 * avatar, the four stats and the resistance icons before the base popup animation starts. Every
 * step copes with a null model by blanking or hiding its widget. Each frame, Update moves the
 * panel above or below according to the touch height and hides the popup as soon as there is no
 * longer exactly one touch.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using TMPro;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland.Abilities
{
    public class BattleEnemyHoldPopupBehaviour : GenericPopupBehaviour
    {
        #region Fields

        /// <summary>
        /// The level number is shown in grey in front of the enemy name, e.g. level 12 and "Goblin"
        /// give "&lt;color=#A0A0A0&gt;LEVEL 12&lt;/color&gt; Goblin".
        /// </summary>
        private const string LEVEL_AND_NAME_FORMAT = "<color=#A0A0A0>LEVEL {0}</color> {1}";
        private const string STAT_FORMAT = "{0} {1}";

        [SerializeField] private float _topLocation;
        [SerializeField] private float _bottomLocation;
        [SerializeField] private Transform _positionContainer;


        [SerializeField] private RawImage _warriorAvatar;
        [SerializeField] private TextMeshProUGUI _levelAndName;
        [SerializeField] private TextMeshProUGUI[] _stats;
        [SerializeField] private BattleEnemyHoldPopupAbilitySkillBehaviour[] _skillSlots;

        [SerializeField] private GameObject _resistance;
        [SerializeField] private GameObject[] _resistanceIcon;

        private IWarriorModel _model;

        [Header("Changing position of the popup")]
        [SerializeField, Range(0, 1)]
        private float _screenCenterOffset = 0.5f;

        #endregion

        #region Setup

        public override TweenBase Show(object parameter)
        {
            // A parameter that is not an IWarriorModel gives a null model, which makes every
            // widget show its empty state.
            _model = parameter as IWarriorModel;
   
            SetupBattleEnemy();

            return base.Show(parameter);
        }

        private void SetupBattleEnemy()
        {
            SetupEnemyName();
            SetupSkills();
            SetupAvatar();
            SetupStats();
            SetupResistance();
        }

        #endregion

        #region Setup sub 
        private void SetupResistance()
        {
            // Immunity None hides the whole resistance block; Magic turns on icon 0 and Melee icon
            // 1. Any other immunity value shows the block with neither icon.
            _resistance.gameObject.ChangeActive(_model != null && _model.InitialStats != null && !(_model.InitialStats.Immunity == Warrior.Immunity.None));
            _resistanceIcon[0].ChangeActive(_model != null && _model.InitialStats != null && _model.InitialStats.Immunity == Warrior.Immunity.Magic);
            _resistanceIcon[1].ChangeActive(_model != null && _model.InitialStats != null && _model.InitialStats.Immunity == Warrior.Immunity.Melee);
        }

        private void SetupStats()
        {
            // Each stat falls back to 0 when the model or its initial stats are missing. The
            // _stats array needs at least four entries, used in the order health, attack, defence,
            // magic.
            var hp = _model != null && _model.InitialStats != null ? _model.InitialStats.HPMax : 0;
            _stats[0].text = string.Format(STAT_FORMAT, QLTextIconGetter.GetStatString(GearItem.StatType.Health, Color.white), StringFormatter.StatNumber(hp, false));
            
            var attack = _model != null && _model.InitialStats != null ? _model.InitialStats.Attack : 0;
            _stats[1].text = string.Format(STAT_FORMAT, QLTextIconGetter.GetStatString(GearItem.StatType.Attack, Color.white), StringFormatter.StatNumber(attack, false));
            
            var defense = _model != null && _model.InitialStats != null ? _model.InitialStats.Defense : 0;
            _stats[2].text = string.Format(STAT_FORMAT, QLTextIconGetter.GetStatString(GearItem.StatType.Defence, Color.white), StringFormatter.StatNumber(defense, false));
            
            var magic = _model != null && _model.InitialStats != null ? _model.InitialStats.Magic : 0;
            _stats[3].text = string.Format(STAT_FORMAT, QLTextIconGetter.GetStatString(GearItem.StatType.Magic, Color.white), StringFormatter.StatNumber(magic, false));
        }

        private void SetupAvatar()
        {
            if (_model == null)
            {
                _warriorAvatar.gameObject.Deactivate();
                return;
            }
            
            // The avatar arrives through a callback, possibly after the popup has closed or been
            // destroyed, so the callback checks the popup and the image before it touches them.
            ResourceLoader.GetEnemyAvatar(_model, (textureAvatar) =>
            {
                if (transform == null || gameObject == null || _warriorAvatar == null || _warriorAvatar.gameObject == null || _warriorAvatar.Destroyed())
                    return;

                _warriorAvatar.gameObject.Activate();
                _warriorAvatar.texture = textureAvatar;
            });
        }

        private void SetupEnemyName()
        {
            if (_model == null || _model.InitialStats == null)
            {
                _levelAndName.text = string.Empty;
                return;
            }
            _levelAndName.text = string.Format(LEVEL_AND_NAME_FORMAT, _model.Level, _model.InitialStats.Name);
        }

        private void SetupSkills()
        {
            var  allSpells = _model != null ? (_model.GetAllSpells()) : null;
            // The number of slots drives the loop, so spells beyond the slot count are not shown.
            // For example, with 3 slots and 2 spells, slots 0 and 1 are filled and slot 2 is
            // hidden.
            var size = _skillSlots.Length;

            for (int i = 0, count = size; i < count; i++)
            {
                if (allSpells == null || allSpells.Length <= i)
                {
                    _skillSlots[i].gameObject.Deactivate();
                }
                else
                {
                    _skillSlots[i].gameObject.Activate();
                    // The skill data is looked up in the world's skill list by the spell's stats
                    // ID, while the model is passed on so the slot can read the live cooldown.
                    _skillSlots[i].SetupSkill(GameMaster.World.AbilitiySkills.GetSkill(allSpells[i].Stats.ID), _model);
                }
            }
        }

        #endregion

        private void UpdatePosition()
        {
            // With no touch there is no position to compare, so the panel stays where it was.
            if (GestureRecognizer.IsAnyTouch() == false)
                return;

            var touchPosition = GestureRecognizer.CurrentPosition();

            // A touch above the threshold moves the panel to _bottomLocation and any other touch
            // to _topLocation. For example, with a height of 1920 and an offset of 0.5 the
            // threshold is 960: a touch at y 1200 gives the bottom position and a touch at y 400
            // gives the top one.
            _positionContainer.transform.localPosition = touchPosition.y > Screen.height * _screenCenterOffset
                ? new Vector3(0, _bottomLocation, 0)
                : new Vector3(0, _topLocation, 0);
        }

        private void Update()
        {
            UpdatePosition();
            // The popup lasts only while a single touch is held; lifting the finger or adding a
            // second touch closes it through the popup manager.
            if (GestureRecognizer.IsSingleTouch() == false)
            {
                PopupManager.Instance.HidePopup(PopupType.BattleEnemyDescription);
            }
        }

    }
}
