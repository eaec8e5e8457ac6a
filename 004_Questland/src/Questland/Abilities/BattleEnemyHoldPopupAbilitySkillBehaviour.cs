/*
 * Fills one skill slot of the enemy hold popup with a skill's name, description, cooldown and
 * icon. SetupSkill stores the skill and the warrior model, then runs each widget step from those
 * two fields. A null skill or model leaves the texts empty or zero and hides the icon. The icon is
 * loaded asynchronously, so OnGraphicLoaded first checks that the slot still exists before it
 * applies the texture.
 */
using Tornelia.Questland;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland.Abilities
{
    public class BattleEnemyHoldPopupAbilitySkillBehaviour : MonoBehaviour
    {
        #region Fields

        [SerializeField] private TextMeshProUGUI _txtSkillName;
        [SerializeField] private TextMeshProUGUI _txtSkillDesc;
        [SerializeField] private TextMeshProUGUI _txtWait;
        [SerializeField] private RawImage _skillIcon;

        private PetSkill _petSkill;
        private IWarriorModel _model;

        #endregion

        #region Setup

        /// <summary>
        /// Both arguments may be null; each widget step checks them itself, so a slot can be reset
        /// by passing nulls.
        /// </summary>
        public void SetupSkill(PetSkill skill, IWarriorModel model)
        {
            _petSkill = skill;
            _model = model;

            SetupSkillName();
            SetupSkillDesc();
            SetupIcon();
            SetupWaitTime();
        }

        #endregion

        #region Setup Widgets

        private void SetupSkillName()
        {
            _txtSkillName.text =  _petSkill != null ? _petSkill.Name : string.Empty;
        }

        private void SetupSkillDesc()
        {
            // The description is always requested with the argument 1, whatever the warrior model
            // holds.
            _txtSkillDesc.text = _petSkill != null ? _petSkill.GetDescription(1) : string.Empty;
        }

        private void SetupWaitTime()
        {
            // The cooldown is read from the model's own spell with the skill's Id, not from the
            // skill data, so it reflects the current battle state.
            var spell = _petSkill == null || _model == null ? null : _model.GetSpell(_petSkill.Id);
            // A missing spell shows "WAIT: 0" rather than an empty label.
            _txtWait.text = $"WAIT: {(spell != null ? spell.CooldownLeft: 0)}";
        }

        private void SetupIcon()
        {
            LoadGraphic();
        }

        private void LoadGraphic()
        {
            if (_petSkill == null)
            {
                _skillIcon.gameObject.Deactivate();
                return;
            }
            var icon = _petSkill.GetIconBundleInfo();
            if (icon == null)
            {
                GLog.Warning("Can't load skill icon graphic");
                _skillIcon.gameObject.Deactivate();
                return;
            }

            ResourceLoader.LoadGameObjectOrTexture(icon, OnGraphicLoaded);
        }

        private void OnGraphicLoaded(GameObject prefab, Texture2D texture)
        {
            // The load callback can arrive after the slot was destroyed; the Unity null check on
            // this catches that case.
            if (this == null || this.Destroyed())
            {
                GLog.Info("Cancelling skill icon");
                _skillIcon.gameObject.Deactivate();
                return;
            }
            // Only the texture result is used, so a prefab-only load hides the icon.
            if (texture == null)
            {
                GLog.Warning("Loaded skill icon is null");
                _skillIcon.gameObject.Deactivate();
                return;
            }
            _skillIcon.texture = texture;
            _skillIcon.gameObject.Activate();
        }

        #endregion
    }
}
