/*
 * Fills a pet skill card with the icon, name and description of the skill a pet has at a given
 * merge count, plus a dots preview for that count. Setup resolves the skill once, and the icon,
 * name and description steps read it from the shared _skill and _pet fields. The icon loads
 * asynchronously and is cached by graphics id, so a repeated setup with the same icon skips the
 * load. The card's height grows with the description text beyond a minimum.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class PetSkillDescriptionBehaviour : MonoBehaviour
    {
        [Header("Icon Loading")]
        [SerializeField] private RawImage _skillIcon;
            
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _description;

        [SerializeField] private PetSkillDotsPreviewBehaviour _mergePreview;
        [SerializeField] private float _minRectHeight;
        [SerializeField] private float _minDescriptionHeight;
        
        private GearItem _pet;
        private PetSkill _skill;
        /// <summary>
        /// Graphics id of the last finished icon load. Together with _downloadedTexture or _prefab,
        /// it decides whether the current icon can be reused.
        /// </summary>
        private int? _lastGraphicID;
        private Texture2D _downloadedTexture;
        private GameObject _prefab;
        
        private void OnEnable()
        {
            UpdateHeight();
        }

        private RectTransform _rect;
        /// <summary>
        /// A null pet gives a null skill. The warning is logged, but setup still runs, so the
        /// labels clear and the preview receives EquipSlot.Unknown.
        /// </summary>
        public void Setup(int mergeCount, GearItem pet)
        {
            _skill = pet?.GetPetSkill(mergeCount);
            _pet = pet;
           
            if (_skill == null)
            {
                GLog.Warning("Given pet skill is null");
            }
                
            SetupSkillIcon();
            SetupSkillName();
            SetupSkillDesc();
            _mergePreview.Setup(pet != null ? pet.Slot :  GearItem.EquipSlot.Unknown, mergeCount);
        }

        private void SetupSkillName()
        {
            _name.text = _skill != null ? _skill.Name : string.Empty;
        }

        private void SetupSkillDesc()
        {
            _description.text = _skill != null && _pet != null
                ? _skill.GetDescription(_pet.GetPetSkillLevel(_skill.Id))
                : string.Empty;

            UpdateHeight();
        }

        private void SetupSkillIcon()
        {
            // The icon stays hidden until a texture is known, and it remains hidden when the skill
            // has no bundle info.
            _skillIcon.gameObject.Deactivate();
            
            if (_skill == null)
            {
                _lastGraphicID = null;
                _downloadedTexture = null;
                _prefab = null;
                return;
            }

            var bundle = _skill.GetIconBundleInfo();
            
            if (bundle == null)
            {
                return;
            }
            
            // The icon is reused only when the id matches and something was actually stored. A
            // failed load records the id but no texture, so the next setup loads it again.
            if (_lastGraphicID.HasValue && _lastGraphicID.Value == bundle.GraphicsId)
            {
                if (_downloadedTexture != null || _prefab != null)
                {
                    _skillIcon.gameObject.Activate();
                    return;
                }
            }

            _lastGraphicID = null;
            _downloadedTexture = null;
            _prefab = null;

            ResourceLoader.LoadPetSkillIcon(bundle, texture =>
            {
                // The id is recorded before the destroyed check, so it is set even when the card
                // is already gone.
                _lastGraphicID = bundle.GraphicsId;
                
                if (this == null || this.Destroyed()) return;
                
                if (texture != null)
                {
                    OnTextureLoaded(texture);
                }
                else
                {
                    GLog.Error("No skill icon was loaded");
                }
            });
        }

        private void OnTextureLoaded(Texture2D texture)
        {
            if (texture == null) return;
            _downloadedTexture = texture;
            _skillIcon.texture = texture;
            _skillIcon.gameObject.Activate();
        }

        private void UpdateHeight()
        {
            if (_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }

            // Rebuilds the text mesh so preferredHeight reflects the text just assigned.
            _description.ForceMeshUpdate();
            
            // For example, with _minRectHeight 200, _minDescriptionHeight 60 and a preferred
            // height of 100, the extra 40 gives 240. A preferred height of 40 gives a negative
            // extra, which is clamped to 0, so the height stays 200.
            float extraHeight = _description.preferredHeight - _minDescriptionHeight;
            _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, _minRectHeight + Mathf.Max(0, extraHeight));
        }
    }
}
