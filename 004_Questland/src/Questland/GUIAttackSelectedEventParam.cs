/*
 * Payload for an attack chosen in the GUI, pairing the attack ID with its spell.
 */
using Tornelia.Questland.MVC;

namespace Questland
{
public class GUIAttackSelectedEventParam
{
    public int AttackID;
    public Tornelia.Questland.MVC.ISpellModel Spell;
}
}
