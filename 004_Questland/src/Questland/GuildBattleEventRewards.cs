/*
 * Reads the static guild battle-event reward table as leagues keyed by id. The constructor
 * registers a policy so the table's children are keyed by their no field instead of by position.
 * GetAll then builds one league per child and converts each key to an int, and ToDictionary throws
 * if two leagues share an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using Tornelia.Questland.Battle;
using Zenject;
using Random = UnityEngine.Random;

// ReSharper disable All

namespace Questland
{
    public class GuildBattleEventRewards
    {
        private readonly IDataRoot _root;

        private const string STATIC_REWARDS = "static_guild_battle_event_rewards";

        [Inject]
        public GuildBattleEventRewards(IDataRoot root)
        {
            _root = root;
            _root.Policies.Add(DataRoot.CreatePolicyPath(STATIC_REWARDS), new DataEntity.Policy(new DataEntity.Policy.ChildKeyInsteadOfIndex("no")));
        }

        public Dictionary<int, GuildBattleEventLeague> GetAll()
        {
            var league = new DataEntity.InterEntity(false, "data", STATIC_REWARDS);

            var list = league.GetMyChildrenWithKeys((entity, key) => new GuildBattleEventLeague(entity, Converter.ConvertToObject<int>(key)));

            return list.ToDictionary(x => x.Id, x => x);
        }
    }
}
