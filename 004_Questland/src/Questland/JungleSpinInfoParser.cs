/*
 * Binds the shared spin-info parsing to the SpinType.Jungle target object.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class JungleSpinInfoParser : SpinInfoParser
    {
        public override SpinInfo GetTargetObject()
        {
            return GetOrCreateTargetObject(SpinType.Jungle);
        }
    }
}
