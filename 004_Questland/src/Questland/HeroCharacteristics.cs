/*
 * Static lookup tables give each fighting class an ordered list of stats and a map from each
 * listed stat to the skill it feeds. Both dictionaries are keyed by FightingClass and are built
 * when the static class is first used. A caller can walk StatsOrder[cls] for the stats in order
 * and then look each one up in Skills[cls]. Unknown has no entry in either table, so indexing with
 * it throws KeyNotFoundException.
 */
using System.Collections.Generic;
// ReSharper disable InconsistentNaming

namespace Questland
{
    public static class HeroCharacteristics
    {

        /// <summary>
        /// Skill is the value side of the Skills table, and several stats can map to the same
        /// skill: for Mage, both Strength and Dexterity give PVPDefence.
        /// </summary>
        public enum Skill
        {
            None,
            Damage,
            HP,
            CritDamage,
            DefenceChance,
            DefenceValue,
            PVPDefence,
            Dodge,
            CritChance,
            SkillPower,
            Armor,
            Magic
        }
        
        /// <summary>
        /// Explicit numbers fix each member's integer value, so casting to or from int keeps the
        /// same mapping even if the members are reordered.
        /// </summary>
        public enum Race
        {
            Human = 0,
            Dwarf = 1,
            Elf = 2
        }

        public enum Gender
        {
            Male = 0,
            Female = 1
        }


        /// <summary>
        /// All four classes have table entries for the first six members, while Attack, Defense,
        /// Health and Magic appear only in the Warrior entries.
        /// </summary>
        public enum Stat
        {
            Strength,
            Intellect,
            Dexterity,
            Luck,
            Vitality,
            Concentration,
            Attack,
            Defense,
            Health,
            Magic
        }

        /// <summary>
        /// Position in each list sets the order in which stats are visited. The Warrior list has
        /// eleven entries with Defense listed twice, so a loop over it visits Defense twice. The
        /// other three classes list only the six base attributes, and the Hunter and Rogue lists
        /// are identical. The field is public and mutable, so a change made anywhere is seen by
        /// every reader.
        /// </summary>
        public static Dictionary<FightingClass, List<Stat>> StatsOrder = new Dictionary<FightingClass, List<Stat>>()
        {
            {
                FightingClass.Warrior,
                new List<Stat>()
                {
                    Stat.Attack,
                    Stat.Defense,
                    Stat.Health,
                    Stat.Magic,
                    Stat.Defense,
                    Stat.Strength,
                    Stat.Vitality,
                    Stat.Luck, 
                    Stat.Concentration,
                    Stat.Dexterity,
                    Stat.Intellect
                }
            },
            {
                FightingClass.Mage,
                new List<Stat>()
                {
                    Stat.Intellect, 
                    Stat.Vitality,
                    Stat.Luck, 
                    Stat.Concentration,
                    Stat.Dexterity,
                    Stat.Strength
                }
            },
            {
                FightingClass.Hunter,
                new List<Stat>()
                {
                    Stat.Dexterity, 
                    Stat.Vitality,
                    Stat.Luck, 
                    Stat.Concentration,
                    Stat.Strength,
                    Stat.Intellect
                }
            },
            {
                FightingClass.Rogue,
                new List<Stat>()
                {
                    Stat.Dexterity, 
                    Stat.Vitality,
                    Stat.Luck, 
                    Stat.Concentration,
                    Stat.Strength,
                    Stat.Intellect 
                }
            }
        }; 

        /// <summary>
        /// For Warrior, every Stat member is a key. For Mage, Hunter and Rogue, only the six base
        /// attributes are, so Skills[Mage][Stat.Attack] throws KeyNotFoundException. For example,
        /// Dexterity yields Damage for Hunter but PVPDefence for Mage.
        /// </summary>
        public static Dictionary<FightingClass, Dictionary<Stat, Skill>> Skills = new Dictionary<FightingClass, Dictionary<Stat, Skill>>()
        {
            {
                FightingClass.Warrior,
                new Dictionary<Stat, Skill>()
                {
                    { Stat.Strength, Skill.Damage},
                    { Stat.Vitality, Skill.HP},
                    { Stat.Dexterity, Skill.Dodge},
                    { Stat.Luck, Skill.CritChance},
                    { Stat.Intellect, Skill.SkillPower},
                    { Stat.Concentration, Skill.CritDamage},
                    { Stat.Attack, Skill.Damage},
                    { Stat.Defense, Skill.Armor},
                    { Stat.Health, Skill.HP},
                    { Stat.Magic, Skill.SkillPower}
                }
            },
            {
                FightingClass.Mage,
                new Dictionary<Stat, Skill>()
                {
                    { Stat.Strength, Skill.PVPDefence},
                    { Stat.Vitality, Skill.HP},
                    { Stat.Dexterity, Skill.PVPDefence},
                    { Stat.Luck, Skill.CritDamage},
                    { Stat.Intellect, Skill.Damage},
                    { Stat.Concentration, Skill.DefenceValue}
                }
            },
            {
                FightingClass.Hunter,
                new Dictionary<Stat, Skill>()
                {
                    { Stat.Strength, Skill.PVPDefence},
                    { Stat.Vitality, Skill.HP},
                    { Stat.Dexterity, Skill.Damage},
                    { Stat.Luck, Skill.CritDamage},
                    { Stat.Intellect, Skill.PVPDefence},
                    { Stat.Concentration, Skill.DefenceValue}
                }
            },
            {
                FightingClass.Rogue,
                new Dictionary<Stat, Skill>()
                {
                    { Stat.Strength, Skill.PVPDefence},
                    { Stat.Vitality, Skill.HP},
                    { Stat.Dexterity, Skill.Damage},
                    { Stat.Luck, Skill.CritDamage},
                    { Stat.Intellect, Skill.PVPDefence},
                    { Stat.Concentration, Skill.DefenceValue}
                }
            }
        }; 

        /// <summary>
        /// Unknown is 0, so default(FightingClass) and an unset field both hold Unknown, which is
        /// not a key in either table.
        /// </summary>
        public enum FightingClass
        {
            Unknown,
            Warrior,
            Mage,
            Rogue,
            Hunter
        }        
    }
}
