/*
 * Lists item effect kinds as sbyte values numbered 0 to 41 without gaps, with Unknown as zero.
 */
namespace Stone.DataFormat
{
    public enum ItemEffect : sbyte
    {
        Unknown = 0,
        BronzeChestKey = 1,
        SilverChestKey = 2,
        GoldenChestKey = 3,
        TrainingPill = 4,
        MeditationCandle = 5,
        SpinToken = 6,
        ExtractPowder = 7,
        Identify = 8,
        AddEnergy = 9,
        LockBoxKey = 10,
        /// <summary>
        /// The key-part effects 11 to 13 follow the same bronze, silver and golden order as the key
        /// effects 1 to 3.
        /// </summary>
        BronzeChestKeyPart = 11,
        SilverChestKeyPart = 12,
        GoldenChestKeyPart = 13,
        ShardWeapon = 14,
        ShardArmor = 15,
        ShardTrinket = 16,
        BankPoint = 17,
        RenewTokenLesser = 18,
        RenewTokenSuperior = 19,
        Material = 20,
        CollectionSeal = 21,
        ItemExperience = 22,
        BarterShopCurrency = 23,
        AddStamina = 24,
        LeagueFight = 25,
        ReforgeCurrency = 26,
        /// <summary>
        /// The three orb enhance effects cover health, damage and defence at 27 to 29.
        /// </summary>
        OrbEnhanceHealth = 27,
        OrbEnhanceDamage = 28,
        OrbEnhanceDefence = 29,
        BattleEventBoss = 30,
        BattleEvent = 31,
        BattleEventLocations = 32,
        BattleEventRanking = 33,
        BattleEventShop = 34,
        GuildCurrency = 35,
        BattleEventMultiplierToken = 36,
        VanityItem = 37,
        BattleX10 = 38,
        TalentSeed = 39,
        SkipBattleEventBoss = 40,
        /// <summary>
        /// Because the underlying type is sbyte, no value above 127 can be added.
        /// </summary>
        IncreaseNameChanges = 41,
    }
}
