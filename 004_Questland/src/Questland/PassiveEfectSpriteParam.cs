using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
/// <summary>
/// Pairs a passive effect type with the sprite to show for it.
/// </summary>
public class PassiveEfectSpriteParam
{
    public PassiveEffectType Effect;
    public Sprite Sprite;
}
}
