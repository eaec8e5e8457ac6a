/*
 * Answers each RequestMyHeroAvatar event by raising SendMyHeroAvatar with the parent transform
 * followed by this object's own. Other listeners can then locate the hero avatar. The subscription
 * is made in CustomAwake before the base setup runs.
 */
using UnityEngine;

namespace Questland
{
    public class BattleHeroAvatarSenderBehaviour : ExtendedMonoBehaviour
    {
        protected override void CustomAwake()
        {
            ListenToEvents(GameEventType.RequestMyHeroAvatar);
            base.CustomAwake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RequestMyHeroAvatar:
                    GameMaster.Events.Rise(GameEventType.SendMyHeroAvatar, new Transform[] { transform.parent, transform });
                    break;
            }

            base.OnGameEvent(gameEvent);
        }
    }
}
