/*
 * Holds an action-point balance that starts at 0 and is clamped to the range 0 to 20 after every
 * change, so no setter or spend can leave it outside that range.
 */
using Tornelia.Stone;

namespace Questland
{
    public class ActionPoints
    {
        private const int AP_INITIAL = 0;
        private const int AP_LIMIT = 20;
        
        public ActionPoints()
        {
            Reset();
        }
        
        public int Value
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Clamps Value into 0..20. For example, ForceSetActionPoints(25) ends at 20, and
        /// ForceSetActionPoints(-3) ends at 0.
        /// </summary>
        private void BoundActionPoints()
        {
            if (Value < 0) Value = 0;
            if (Value > AP_LIMIT) Value = AP_LIMIT;
        }
        
        public void ForceSetActionPoints(int points)
        {
            Value = points;
            BoundActionPoints();
        }

        public bool UseActionPoints(int actionPoints)
        {
            // A cost larger than the balance is refused and leaves Value unchanged: with 5 points,
            // spending 7 fails and spending 3 leaves 2. A negative cost passes this check and
            // raises the balance, which is then capped at 20.
            if (actionPoints > Value) return false;
            Value -= actionPoints;
            BoundActionPoints();
            return true;
        }
        
        public void Reset()
        {
            Value = AP_INITIAL;
        }
        
        public void Increment()
        {
            // At 20 this still ends at 20 after clamping.
            Value++;
            BoundActionPoints();
        }
    }
}
