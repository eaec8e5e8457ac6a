/*
 * Serializable record of a pet evolve level's settings plus two integer lists, both created empty.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
    [Serializable]
    public class PetEvolveData
    {
        public int EvolveLevel;
        public int MaxSkillUpgradeLevel;
        public readonly List<int> RequiredItems = new List<int>();
        public readonly List<int> RequiredAmounts = new List<int>();
    }
}
