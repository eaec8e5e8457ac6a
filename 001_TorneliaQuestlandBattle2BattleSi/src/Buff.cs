/*
 * Holds one applied buff: its effect, trigger, spirit color and count filters, and a remaining
 * duration. The duration is the only state that changes after construction. Reduce counts it down,
 * CheckSpiritsColorsMatch filters by spirit color and count, and ToDataArray serializes the
 * current state.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class Buff
    {
        private readonly BuffEffect _effect;
        private readonly int _spiritColorsMask;
        private readonly int _spiritCountsMask;
        private readonly PassiveTrigger _trigger;
        private readonly int _triggerParam;
        private readonly string _assetCode;
        private readonly double _value;
        private int _duration;
        private readonly int _buffId;
        private readonly List<Fighter> _deactivateBy;

        public Buff(int buffId, PassiveTrigger trigger, int triggerParam, List<Fighter> deactivateBy, BuffEffect effect, string assetCode, int spiritColorsMask, int spiritCountsMask, int duration, double value)
        {
            _buffId = buffId;
            _effect = effect;
            _duration = duration;
            _value = value;
            _spiritColorsMask = spiritColorsMask;
            _spiritCountsMask = spiritCountsMask;
            _trigger = trigger;
            _triggerParam = triggerParam;
            _assetCode = assetCode;
            _deactivateBy = deactivateBy;
        }

        public BuffEffect Effect
        {
            get { return _effect; }
        }

        public int SpiritColorMask
        {
            get { return _spiritColorsMask; }
        }

        public int SpiritCountsMask
        {
            get { return _spiritCountsMask; }
        }

        public double Value
        {
            get { return _value; }
        }

        public int BuffId
        {
            get { return _buffId; }
        }

        public PassiveTrigger Trigger
        {
            get { return _trigger; }
        }

        public int TriggerParam
        {
            get { return _triggerParam; }
        }

        public List<Fighter> DeactivateBy
        {
            get { return _deactivateBy; }
        }

        /// <summary>
        /// Decrements first, then reports whether any duration remains. A duration of 3 returns
        /// true, true, then false on the third call; a starting duration of 0 or less returns false
        /// on the first call.
        /// </summary>
        public bool Reduce()
        {
            _duration--;
            return _duration > 0;
        }

        /// <summary>
        /// Colors 1, 2 and 3 map to mask bits 1, 2 and 4, and counts 1, 2 and 4 map to bits 1, 2
        /// and 4. A color mask of 5 rejects color 2. Any other color or count, such as a count of
        /// 3, is not checked and passes.
        /// </summary>
        public bool CheckSpiritsColorsMatch(int spiritColor, int spiritsCount)
        {
            if(spiritColor == 1 && (_spiritColorsMask & 1) == 0)
            {
                return false;
            }

            if (spiritColor == 2 && (_spiritColorsMask & 2) == 0)
            {
                return false;
            }

            if (spiritColor == 3 && (_spiritColorsMask & 4) == 0)
            {
                return false;
            }

            if(spiritsCount == 1 && (_spiritCountsMask & 1) == 0)
            {
                return false;
            }

            if (spiritsCount == 2 && (_spiritCountsMask & 2) == 0)
            {
                return false;
            }

            if (spiritsCount == 4 && (_spiritCountsMask & 4) == 0)
            {
                return false;
            }
            
            return true;
        }

        public string ToDataArray()
        {
            int effectCode = (int)_effect;
            // Negating the effect code gives both parts the same sign. Buff id -7 with effect 12
            // packs to -700 + -12 = -712, and buff id 5 with effect 12 packs to 512.
            if (_buffId < 0)
                effectCode = -effectCode;

            int packedCode = _buffId * 100 + effectCode;

            // The value is written with invariant culture so its decimal separator does not depend
            // on the machine. The duration written is the remaining one, after any Reduce calls.
            return "[" + packedCode + ",\"" + _assetCode + "\"," + _value.ToString(CultureInfo.InvariantCulture) + "," + _duration + "]";
        }
    }
}
