/*
 * Holds an EffectChain together with a Fighter; both are set only in the constructor, so the
 * pairing cannot be changed afterwards.
 */
using Tornelia.Questland.Battle2.BattleSimulator;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class TupleEffectChainFighter
    {
        public EffectChain EffectChain { get; private set; }
        public Fighter Fighter { get; private set; }
        public TupleEffectChainFighter(EffectChain e, Fighter f)
        {
            this.EffectChain = e;
            this.Fighter = f;
        }
    }
}
