/*
 * Shows one entry of the battle attack order: the warrior's portrait, a dead marker, and, for
 * living non-player warriors, the icon of the spell they use. Warriors with one of the three
 * player AI kinds get a hero avatar that is created once and reused, and the others get an enemy
 * texture loaded asynchronously. Each async load captures a request counter that Setup increments,
 * so a callback from an earlier Setup is dropped once a newer one has started. Dead warriors and
 * entries with no spell are drawn at half alpha.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class QLAttackOrderAvatarBehaviour : MonoBehaviour
    {
        [SerializeField] private RawImage _mobAvatar;
        [SerializeField] private RectTransform _avatarParent;
        [SerializeField] private RawImage _spellIcon;
        [SerializeField] private Texture _defaultSpellIcon;
        [SerializeField] private GameObject _deadMarker;

        private QLHeroInfoAvatarBehaviour _heroAvatar;
        private Color _color;
        /// <summary>
        /// Incremented on each avatar setup. An enemy texture callback applies its result only
        /// while its captured value still matches.
        /// </summary>
        private int _avatarRequest;
        private int _spellRequest;
        
        public void Setup(QLBattleGuiAttackOrderBehaviour.AttackLog log)
        {
            if (log == null || log.Warrior == null)
            {
                GLog.Warning("missing data during QLAttackOrderAvatarBehaviour setup");
                return;
            }

            SetupAvatar(log.Warrior);
            _deadMarker.ChangeActive(!log.Warrior.IsAlive);
            // For example, a living warrior with SpellID 5 is drawn white, while a dead one, or
            // one with SpellID 0, is drawn at alpha 0.5. The colour goes to both the mob image and
            // the hero avatar.
            _color = log.Warrior.IsAlive && log.SpellID > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);
            SetupColor();
            // Shows whatever icon is left over from an earlier setup. The branch below then hides
            // it or replaces it.
            _spellIcon.gameObject.ChangeActive(_spellIcon.texture != null);
            
            // Incremented before the branch, so a pending spell load from a previous Setup is
            // discarded even when this entry shows no icon.
            _spellRequest++;
            if (log.Warrior.IsPlayer || !log.Warrior.IsAlive || log.SpellID <= 0)
            {
                _spellIcon.gameObject.Deactivate();
            }
            else
            {
                SetupSkillIcon(log.SpellID);
            }
        }

        private void SetupColor()
        {
            _mobAvatar.color = _color;

            if (_heroAvatar != null)
            {
                _heroAvatar.SetupColor(_color);
            }
        }

        private void SetupAvatar(IWarriorModel warrior)
        {
            if (this == null || this.Destroyed() || warrior == null) return;
            _avatarRequest++;

            // These three AI kinds use the hero avatar. Every other AI uses a downloaded enemy
            // texture.
            if (warrior.InitialStats.AI == WarriorAI.PlayerCampaign ||
                warrior.InitialStats.AI == WarriorAI.PlayerAttacker ||
                warrior.InitialStats.AI == WarriorAI.PlayerDefender)
            {
                _mobAvatar.gameObject.Deactivate();

                // Create new avatar if needed.
                if (_heroAvatar == null)
                {
                    // Created once, sized to the parent's width, and reused by later setups.
                    _heroAvatar = ResourceLoader.CreateHeroAvatar(_avatarParent, Vector2.zero, (int) _avatarParent.sizeDelta.x);
                }
                
                // The sign of the ID is ignored, so a negative ID shows the same avatar as its
                // positive value.
                _heroAvatar.SetupAvatar(Mathf.Abs(warrior.InitialStats.ID));
                _heroAvatar.gameObject.Activate();
                
                // Applies the current _color. Setup calls SetupColor again right after this with
                // the new entry's colour.
                SetupColor();
            }
            else
            {                
                if (_heroAvatar != null)
                {
                    _heroAvatar.gameObject.Deactivate();
                }
                
                var request = _avatarRequest;
                ResourceLoader.GetEnemyAvatar(warrior, textureAvatar =>
                {
                    // Drops the texture if this object is destroyed, a newer avatar request has
                    // started, or the image is gone.
                    if (this == null || this.Destroyed() || request != _avatarRequest || _mobAvatar == null || _mobAvatar.gameObject == null || _mobAvatar.Destroyed()) return;
                    _mobAvatar.texture = textureAvatar;
                    _mobAvatar.gameObject.Activate();
                });
            }
        }

        private void SetupDefaultSkillIcon()
        {
            _spellIcon.texture = _defaultSpellIcon;
            _spellIcon.gameObject.Activate();
        }
        
        private void SetupSkillIcon(int spellID)
        {
            // A missing skill, missing bundle info or failed load each fall back to
            // _defaultSpellIcon, so the icon is never left empty.
            var skill = GameMaster.World.AbilitiySkills.GetSkill(spellID);

            if (skill == null)
            {
                SetupDefaultSkillIcon();
                return;
            }
            
            var bundle = skill.GetIconBundleInfo();
            
            if (bundle == null)
            {
                SetupDefaultSkillIcon();
                return;
            }
            
            var request = _spellRequest;
            ResourceLoader.LoadPetSkillIcon(bundle, texture =>
            {
                // Ignores the result if Setup has run again since this load began.
                if (this == null || this.Destroyed() || request != _spellRequest) return;
                
                if (texture != null)
                {
                    _spellIcon.texture = texture;
                    _spellIcon.gameObject.ChangeActive(texture != null);
                }
                else
                {
                    SetupDefaultSkillIcon();
                }
            });
        }
    }
}
