namespace Questland
{
/// <summary>
/// Event data of ShowEqippedBattleTalent: which equipped talent slot the battle screen shows or
/// hides.
/// </summary>
public class BattleEquippedTalentEventParam : GameEventParam
{
    public GearItem.EquipSlot Slot;
    public bool Show;
}
}
