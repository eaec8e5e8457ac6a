/*
 * WearableSet exposes the id, name and icon id of its data. WearableSets matches data entries by
 * ID and wraps new entries as WearableSet. The lookups scan Objects linearly and return the first
 * match, or a fallback when none matches: null for the set, "..." for the name and 0 for the icon.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
    public class WearableSet : DataObject<WearableSetData>, IWearableSetModel
    {
        public uint ID { get { return Data.ID; } }
        public string Name { get { return Data.Name; } }
        public uint IconID { get { return Data.IconID; } }
    }

    public class WearableSets : MultiDataContainer<WearableSet, WearableSetData>
    {
        protected override bool AreSame(WearableSetData a, WearableSetData b)
        {
            return a.ID == b.ID;
        }

        protected override WearableSet Create(WearableSetData data)
        {
            return DataObject<WearableSetData>.Create<WearableSet>(data);
        }

        public WearableSet GetById(uint setId)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                var item = Objects[i];
                if (item.ID == setId)
                    return item;
            }

            return null;
        }

        public string GetSetName(uint setId)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                var item = Objects[i];
                if (item.ID == setId)
                    return item.Name;
            }

            return "...";
        }

        public uint GetSetIconId(uint setId)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                var item = Objects[i];
                if (item.ID == setId)
                    return item.IconID;
            }

            return 0;
        }

        public GearItem GetSetIconItem(uint setId)
        {
            // Builds a fresh GearItem from empty item data, whose forced template carries only the
            // set's icon id as GraphicsID (0 for an unknown set), and sets IsPreviouable to false.
            var templateData = new ItemTemplateData { GraphicsID = (int)GetSetIconId(setId) };
            var item = DataObject<ItemData>.Create<GearItem>(new ItemData());
            item.SetForcedTemplate(templateData);
            item.IsPreviouable = false;
            return item;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without affecting Objects.
        /// </summary>
        public List<IWearableSetModel> GetAll()
        {
            var list = new List<IWearableSetModel>();
            for (int i = 0, total = Objects.Count; i < total; i++)
                list.Add(Objects[i]);

            return list;
        }
    }
}
