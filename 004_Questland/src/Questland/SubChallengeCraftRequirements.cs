/*
 * Holds the crafting requirements of a sub-challenge and answers questions over all of them by
 * scanning Objects in order. Incoming data is matched to an existing entry when set id, equip
 * slot, quality, orb stat and requirement type all agree. Several queries stop at the first
 * requirement of a given type, so when a type appears more than once only the earliest entry is
 * consulted.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class SubChallengeCraftRequirements : MultiDataContainer<SubChallengeCraftRequirement, SubChallengeCraftRequirementData>
    {
        protected override bool AreSame(SubChallengeCraftRequirementData a, SubChallengeCraftRequirementData b)
        {
            return a.SetId == b.SetId &&
                a.RequiredEquipSlot.Equals(b.RequiredEquipSlot) &&
                a.RequiredQuality.Equals(b.RequiredQuality) &&
                a.RequiredOrbStatType.Equals(b.RequiredOrbStatType) &&
                a.RequirementType.Equals(b.RequirementType);
        }

        protected override SubChallengeCraftRequirement Create(SubChallengeCraftRequirementData data)
        {
            return DataObject<SubChallengeCraftRequirementData>.Create<SubChallengeCraftRequirement>(data);
        }

        /// <summary>
        /// Counts only entries whose IsActive is true.
        /// </summary>
        public int GetCountOfRequirements()
        {
            int count = 0;
            for (int i = 0; i < Objects.Count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (req.IsActive)
                {
                    count++;
                }
            }
            return count;
        }

        public List<SubChallengeCraftRequirement> GetAllActiveRequirements()
        {
            List<SubChallengeCraftRequirement> requirements = new List<SubChallengeCraftRequirement>();

            for (int i = 0; i < Objects.Count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (req.IsActive)
                {
                    requirements.Add(req);
                }
            }
            return requirements;
        }

        public bool AreAllRequirementsMeetingConditions(List<IItemModel> insertedItems)
        {
            // Every requirement is asked, active or not; one refusal gives false, and an empty
            // container gives true.
            for (int i = 0; i < Objects.Count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (!req.AreMeetingConditions(insertedItems))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsRequirementActive(ChallengeCraftRequirementType type)
        {
            // The first requirement of the type decides, and when none matches the type counts as
            // inactive.
            for (int i = 0, count = Objects.Count; i < count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (req.RequirementType.Equals(type))
                {
                    return req.IsActive;
                }
            }
            return false;
        }

        public int GetValueForActiveRequirement(ChallengeCraftRequirementType type)
        {
            // Returns the value of the first requirement of this type without checking IsActive,
            // or 0 when none exists.
            for (int i = 0, count = Objects.Count; i < count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (req.RequirementType.Equals(type))
                {
                    return req.GetCorrespondingValue();
                }
            }
            return 0;
        }

        public bool IsMeetingConditionsToInsert(IItemModel item)
        {
            // An item may be inserted only if every requirement's global check accepts it; with no
            // requirements, any item passes.
            for (int i = 0, count = Objects.Count; i < count; i++)
            {
                SubChallengeCraftRequirement req = Objects[i];
                if (!req.IsMeetingGlobalRequirements(item))
                    return false;
            }
            return true;
        }
    }
}
