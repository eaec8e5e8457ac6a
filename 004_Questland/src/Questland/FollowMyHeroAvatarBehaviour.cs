/*
 * Follows the player's hero avatar. On enable it requests the avatar, and the first reply sets the
 * target to the reply's first transform and the offset to the second transform's local position;
 * replies with fewer than two entries are ignored. Enabling, or a change to auto-attack, starts a
 * three-second burst of per-frame following, after which a delayed job restores the earlier
 * settings. Destruction removes the delegates and that job.
 */
using UnityEngine;

namespace Questland {
    public class FollowMyHeroAvatarBehaviour : FollowTransform {
        private void OnDestroy() {
            GameMaster.Events.RemoveDelegate(GameEventType.SendMyHeroAvatar, OnMyHeroAvatarReceived);
            GameMaster.Events.RemoveDelegate(GameEventType.BattleAutoAttackChanged, FollowAvatar);
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
        }

        public void OnEnable() {
            GameMaster.Events.AddDelegate(GameEventType.SendMyHeroAvatar, OnMyHeroAvatarReceived);
            GameMaster.Events.AddDelegate(GameEventType.BattleAutoAttackChanged, FollowAvatar);
            GameMaster.Events.Rise(GameEventType.RequestMyHeroAvatar);
            FollowAvatar(null);
        }

        private void OnMyHeroAvatarReceived(GameEvent gameEvent) {
            GameMaster.Events.RemoveDelegate(GameEventType.SendMyHeroAvatar, OnMyHeroAvatarReceived);
            Transform[] avatarInfo = gameEvent.Parameter as Transform[];
            if (avatarInfo == null || avatarInfo.Length < 2) return;

            Target = avatarInfo[0];
            LocalOffset = avatarInfo[1].localPosition;
        }

        private void FollowAvatar(GameEvent gameEvent) {
            // A new burst is skipped while updating is already on, so the settings saved by an
            // earlier burst are not overwritten.
            if (UseUpdate || UseLateUpdate) return;
            bool setPositionOnlyOnceState = SetPositionOnlyOnce;
            UseUpdate = true;
            SetPositionOnlyOnce = false;
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(3D, () => {
                UseUpdate = false;
                SetPositionOnlyOnce = setPositionOnlyOnceState;
            }, this, Job.ExecuteType.Update));
        }
    }
}
