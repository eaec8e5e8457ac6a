/*
 * Finds perk tracks under "data"/"static_perks", where each child's key becomes that track's type
 * string. The whole list is rebuilt from the entity on every lookup, so each call returns new
 * Perks objects.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland
{
    public class PerksList
    {
        private readonly DataEntity.InterEntity _entity;

        [Inject]
        public PerksList(IDataRoot root)
        {
            _entity = new DataEntity.InterEntity(false, "data", "static_perks");
        }

        private List<Perks> AllPerks
        {
            get
            {
                if (!_entity.IsValid)
                    return null;

                var entries =
                    _entity.GetMyChildrenWithKeys((entity, type) =>
                    {
                        
                        // The child key is converted to a string and later compared with the
                        // requested type, such as Perks.VIP_STATUS.
                        var t = Converter.ConvertToObject<string>(type);
                        return new Perks(entity, t);
                    });

                return entries;
            }
        }

        public Perks GetPerksOfType(string type)
        {
            var perks = AllPerks;

            // A missing root entity returns null without a warning; an unknown type logs a warning
            // below.
            if (perks == null)
                return null;

            for (int i = 0, count = perks.Count; i < count; i++)
            {
                if (perks[i].Type == type)
                    return perks[i];
            }

            GLog.Warning("Couldn't find perks for requested type.",
                "Requested perks type: " + type);
            return null;
        }
    }
}
