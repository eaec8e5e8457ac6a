/*
 * Reuses the secret code reward parsing but resolves rewards under OtherCode instead of MyCode.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroSecretCodeRewardByOthersParser : HeroSecretCodeRewardByMeParser
    {
        public HeroSecretCodeRewardByOthersParser()
        {
        }

        protected override SecretCodeType GetSecretCodeType()
        {
            return SecretCodeType.OtherCode;
        }
    }
}
