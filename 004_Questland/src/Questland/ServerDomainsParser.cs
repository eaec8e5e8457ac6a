/*
 * Replaces the CDN domain list from a reply whose elements are plain values. BeforParseMultiple
 * clears the list once, then ParseCustom converts each element to a string and passes it to the
 * virtual AddItem, which a subclass can point at another list.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class ServerDomainsParser : Parser<NullRevertible, NullData>
	{
		private NullMultiContainer _temporaryMultiContainer;

		protected override void BeforParseMultiple()
		{
			NetworkSettings.ClearCdnDomains();
		}

		protected override void ParseData(Dictionary<string, object> data, NullData storage)
		{
		}

		protected virtual void AddItem(string item)
		{
			NetworkSettings.AddCdnDomain(item);
		}

		public override void ParseCustom(object data)
		{
			string result = null;

			// Elements that do not convert to a string are skipped.
			if (Converter.TryConvert(data, ref result))
			{
				AddItem(result);
			}
		}

		protected override MultiDataContainer<NullRevertible, NullData> GetMultipleContainer()
		{
			return _temporaryMultiContainer ?? (_temporaryMultiContainer = new NullMultiContainer());
		}

		public override void NotifyFinished()
		{
		}
	}
}
