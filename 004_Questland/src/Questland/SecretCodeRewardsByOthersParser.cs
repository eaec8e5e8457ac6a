/*
 * Same tier parsing as the base class, filed under OtherCode, with the finish event suppressed.
 */
namespace Questland
{
    public class SecretCodeRewardsByOthersParser : SecretCodeRewardsByMeParser
    {
        public override void NotifyFinished()
        {
        }

        protected override SecretCodeType GetSecretCodeType()
        {
            return SecretCodeType.OtherCode;
        }
    }
}
