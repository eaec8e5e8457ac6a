/*
 * Fills one pet skill slot: name, description, level badge and an icon loaded asynchronously.
 * Setup stores the skill and the optional pet in protected fields, which subclasses overriding it
 * can use, and then fills each part. The parts that depend on level read the pet's level for this
 * skill ID, so without a pet the description is empty and the level badge is hidden.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class QLPetSkillSlotBehaviour : MonoBehaviour
    {
        [Tooltip("1, 2, or 4 gems")]
        [SerializeField]
        private int _mergedDotsCount;
        [SerializeField]
        private TextMeshProUGUI _txtSkillName;
        [SerializeField]
        private TextMeshProUGUI _txtSkillDesc;
        [SerializeField]
        private RawImage _skillIcon;
        [SerializeField]
        private TextMeshProUGUI _txtSkillLevel;
        [SerializeField]
        private GameObject _goSkillLevel;
        /// <summary>
        /// Both fields may be null, and every setup step checks them.
        /// </summary>
        protected PetSkill PetSkill;
        protected GearItem Pet;

        public virtual void Setup(PetSkill petSkill, GearItem pet = null)
        {
            this.PetSkill = petSkill;
            this.Pet = pet;
            this.SetupSkillName();
            this.SetupSkillDesc();
            this.SetupIcon();
            this.SetupSkillLevel();
        }

        private void SetupSkillLevel()
        {
            // The level badge is optional in the prefab.
            if (this._goSkillLevel == null)
                return;
            if (this.Pet == null || this.PetSkill == null)
            {
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(this._goSkillLevel);
            }
            else
            {
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Activate(this._goSkillLevel);
                int petSkillLevel = this.Pet.GetPetSkillLevel(this.PetSkill.Id);
                this._txtSkillLevel.text = petSkillLevel.ToString();
            }
        }

        private void SetupSkillName()
        {
            this._txtSkillName.text = this.PetSkill != null ? this.PetSkill.Name : string.Empty;
        }

        private void SetupSkillDesc()
        {
            // The description depends on level, so GetDescription receives the pet's level for
            // this skill.
            this._txtSkillDesc.text = this.PetSkill == null || this.Pet == null ? string.Empty : this.PetSkill.GetDescription(this.Pet.GetPetSkillLevel(this.PetSkill.Id));
        }

        private void SetupIcon()
        {
            this.LoadGraphic();
        }

        private void LoadGraphic()
        {
            if (this.PetSkill == null)
            {
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(this._skillIcon.gameObject);
            }
            else
            {
                AssetBundleInfo iconBundleInfo = this.PetSkill.GetIconBundleInfo();
                // Without bundle info nothing is loaded and the icon is hidden.
                if (iconBundleInfo == null)
                {
                    GLog.Warning("Can't load skill icon graphic");
                    global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(this._skillIcon.gameObject);
                }
                else
                    ResourceLoader.LoadGameObjectOrTexture(iconBundleInfo, new System.Action<GameObject, Texture2D>(this.OnGraphicLoaded));
            }
        }

        private void OnGraphicLoaded(GameObject prefab, Texture2D texture)
        {
            // The slot may be destroyed before loading finishes, and Unity's == also catches
            // destroyed objects.
            if (this == null || this.Destroyed())
            {
                GLog.Info("Cancelling skill icon");
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(this._skillIcon.gameObject);
            }
            else if (texture == null)
            {
                GLog.Warning("Loaded skill icon is null");
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(this._skillIcon.gameObject);
            }
            else
            {
                // Only the texture is shown; the prefab argument is not used here.
                this._skillIcon.texture = texture;
                global::Tornelia.Stone.Extensions.GameObjectExtensions.Activate(this._skillIcon.gameObject);
            }
        }

        /// <summary>
        /// Returns the count set in the inspector; the slot never changes it.
        /// </summary>
        public int GetMergeDotsCount()
        {
            return this._mergedDotsCount;
        }
    }
}
