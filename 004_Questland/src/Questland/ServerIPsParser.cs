/*
 * Follows the same flow as the domain parser, but clears and fills the CDN IP list instead.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class ServerIPsParser : ServerDomainsParser
	{
		protected override void BeforParseMultiple()
		{
			NetworkSettings.ClearCdnIPs();
		}

		protected override void AddItem(string item)
		{
			NetworkSettings.AddCdnIP(item);
		}
	}
}
