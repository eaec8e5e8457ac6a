/*
 * Reports guild membership to achievements. Any of three guild events calls OnJoinedGuild, and a
 * coroutine started in Awake keeps polling the hero and reports membership once per component
 * lifetime. OnJoinedGuild checks membership itself, so events that fire while the hero is outside
 * a guild report nothing.
 */
using System.Collections;

namespace Questland
{
    public class QLAchievementsBehaviour : ExtendedMonoBehaviour
    {
        protected override void Awake()
        {
            ListenToEvents(GameEventType.GuildsUpdated, GameEventType.GuildMemberInfoChanged, GameEventType.GuildUpdated);
            StartCoroutine(COR_CheckAchievements());
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.GuildsUpdated:
                case GameEventType.GuildMemberInfoChanged:
                case GameEventType.GuildUpdated:
                    QLAchievements.Instance.OnJoinedGuild();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private IEnumerator COR_CheckAchievements()
        {
            bool wasInGuildReported = false;
            for(;;)
            {
                // Passes where Instance is null are skipped. After the first report,
                // wasInGuildReported stops further reports from this loop.
                yield return 60f;
                if (QLAchievements.Instance == null)
                {
                    continue;
                }

                if (!wasInGuildReported && GameMaster.Hero != null && GameMaster.Hero.IsInGuild())
                {
                    wasInGuildReported = true;
                    QLAchievements.Instance.OnJoinedGuild();
                }
            }
        }
    }
}
