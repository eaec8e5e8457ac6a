using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Uploads the last memory statistics of the client (JSON text as bytes).
	/// </summary>
	public class ConsoleLogMemoryRequest : HTTPRequest
	{
		private readonly byte[] _data;

		public ConsoleLogMemoryRequest(byte[] data)
		{
			_data = data;
		}

		public override string URL()
		{
			return "console/logmemory/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddBinaryData("data", _data);
			return form;
		}
	}
}
