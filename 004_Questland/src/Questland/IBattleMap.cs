/*
 * Map contract for scrolling to a battle location or to a newly unlocked one; both calls take the
 * same optional corner start, completion callback and instant flag.
 */
using UnityEngine;
using Tornelia.Questland.Battle;

namespace Questland
{
    public interface IBattleMap
    {
        void ScrollToBattle(BattleLocationType locationType, bool fromCorner = false, System.Action onFinish = null, bool instant = false);
        void ScrollToNewUnlockedLocation(BattleLocationType locationType, bool fromCorner = false, System.Action onFinish = null, bool instant = false);
    }
}
