/*
 * Gold, experience and item counts from an automatic battle, each with its bonus.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
public class AutoBattleResult : MonoBehaviour
{
    public int Gold;
    public int GoldBonus;
    public int Exp;
    public int ExpBonus;
    /// <summary>
    /// Created empty, so callers can add entries without a null check.
    /// </summary>
    public Dictionary<long, int> Items = new Dictionary<long, int>();
}
}
