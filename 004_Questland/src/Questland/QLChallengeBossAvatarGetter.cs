/*
 * Shows the current boss challenge monster avatar in the Image on the same object, or an avatar
 * chosen by the caller. OnEnable caches the Image and ForceAvatar stores an override ID; both lead
 * to SetupAvatar. SetupAvatar does nothing when the wanted ID is already shown. Otherwise it
 * cancels any pending load and starts a resource job whose callback sets the sprite.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [RequireComponent(typeof(Image))]
    public class QLChallengeBossAvatarGetter : MonoBehaviour
    {
        private Image _avatar;
        /// <summary>
        /// ID of the sprite now shown. It is written only in the load callback, so a load that has
        /// not yet completed does not stop a later request for the same ID.
        /// </summary>
        private int _loadedAvatarID;
        /// <summary>
        /// Null means the world's boss challenge avatar is used. Any value overrides it until
        /// ForceAvatar(null) is called.
        /// </summary>
        private int? _forcedID;
        private ResourceJob<Sprite> _avatarJob;
        
        protected void OnEnable()
        {
            if (_avatar == null)
            {
                _avatar = GetComponent<Image>();
            }

            SetupAvatar();
        }

        public void ForceAvatar(int? id)
        {
            _forcedID = id;
            
            SetupAvatar();
        }

        private void SetupAvatar()
        {
            // ForceAvatar can run before OnEnable has cached the Image. In that case only the
            // forced ID is stored, and the load happens when the object is enabled.
            if (_avatar == null)
            {
                return;
            }

            int avatarID = _forcedID ?? GameMaster.World.BossChallenge.AvatarGraphicId;

            if (_loadedAvatarID == avatarID)
            {
                return;
            }

            if (_avatarJob != null)
            {
                _avatarJob.Cancel();
            }

            _avatarJob = ResourceLoader.LoadMonsterAvatar(avatarID, delegate(Sprite sprite)
            {
                // The callback can arrive after this component has been destroyed, so it must not
                // touch the Image then.
                if (this == null || this.Destroyed())
                {
                    return;
                }
                
                _loadedAvatarID = avatarID;

                _avatar.sprite = sprite;
            });
        }
    }
}
