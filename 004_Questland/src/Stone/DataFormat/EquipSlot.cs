/*
 * Lists item slot kinds as sbyte values from 0 (Unknown) to 22 without gaps, well within sbyte's
 * range of -128 to 127, so each fits in one signed byte.
 */
namespace Stone.DataFormat
{
    public enum EquipSlot : sbyte
    {
        Unknown = 0,
        Head = 1,
        Chest = 2,
        Hands = 3,
        Legs = 4,
        Ring = 5,
        Amulet = 6,
        MainHand = 7,
        OffHand = 8,
        Pet = 9,
        Talisman = 10,
        Potion = 11,
        Orb = 12,
        Lockbox = 13,
        Usable = 14,
        Valuable = 15,
        Giftbox = 16,
        ExactShard = 17,
        BarberShop = 18,
        GuildBanner = 19,
        TalentOne = 20,
        TalentTwo = 21,
        TalentThree = 22,
    }
}
