/*
 * Reads one mini event ranking from entity data: its type, event id, league index and a ladder of
 * entries, each with a 1-based position taken from the key of its ladder child. The hero's own
 * entry is found by matching the player id against the hero's ID, and the explicit IRankingList
 * members return the same ladder and entry.
 */
using System;
using System.Linq;
using DataEntity;
using JetBrains.Annotations;

namespace Questland
{
    public class MiniEventRankingList : InfoEntityData, IRankingList
    {
        public MiniEventRankingList(InterEntity entity) : base(entity)
        {
        }

        public string Type => Entity.Value<string>("type");
        public int EventId => Entity.Value<int>("event_id");
        public int LeagueIndex => Entity.Value<int>("league_index");
        /// <summary>
        /// Key 0 becomes position 1, and each key is cast to int. The array is rebuilt on every
        /// read, which is why GetMyPosition keeps it in a local.
        /// </summary>
        public MiniEventRankingEntry[] Ladder =>
            Entity.GetChildrenWithKeys((InterEntity entity, object index) =>
                new MiniEventRankingEntry(entity, (int) index + 1), "ladder").ToArray();

        [CanBeNull]
        public MiniEventRankingEntry GetMyPosition()
        {
            MiniEventRankingEntry[] ladder = Ladder;
            if (Ladder == null)
            {
                return null;
            }

            Hero hero = GameMaster.Hero;
            if (hero == null)
            {
                return null;
            }

            return ladder.FirstOrDefault(x => x.PlayerId == hero.ID);
        }

        IPlayerRankingPosition[] IRankingList.Ladder => Ladder;

        IPlayerRankingPosition IRankingList.GetMyPosition()
        {
            return GetMyPosition();
        }

        /// <summary>
        /// The entry at a 1-based place, or null when the ladder is shorter.
        /// </summary>
        public IPlayerRankingPosition GetEntryAtPosition(int position)
        {
            return Ladder.FirstOrDefault(x => x.Position == position);
        }

        /// <summary>
        /// The hero's 0-based index in the ladder, or -1 when absent.
        /// </summary>
        public int GetMyLadderIndex()
        {
            Hero hero = GameMaster.Hero;
            return hero == null ? -1 : Array.FindIndex(Ladder, x => x.PlayerId == hero.ID);
        }
    }
}
