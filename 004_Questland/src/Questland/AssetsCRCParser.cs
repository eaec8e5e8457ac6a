/*
 * Handles the assets CRC as a custom value. ParseCustom converts the payload to a string and
 * stores it in Settings.Instance.NewAssetsCRC, while the dictionary path and the finish
 * notification do nothing.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;


namespace Questland
{
	public class AssetsCRCParser : Parser<NullRevertible, NullData>
	{
		public AssetsCRCParser()
			: base()
		{

		}

		protected override void ParseData(System.Collections.Generic.Dictionary<string, object> data, NullData storage)
		{
			//do nothing - not in use
		}

		public override void NotifyFinished()
		{
			//not in use
		}

		public override void ParseCustom(object data)
		{
            var crc = Converter.ConvertToObject(data, typeof(string)) as string;
            Settings.Instance.NewAssetsCRC.Set(crc);
		}
	}
}
