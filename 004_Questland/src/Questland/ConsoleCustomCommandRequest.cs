using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Sends a console line starting with "." whole to the server, which runs it as a command.
	/// </summary>
	public class ConsoleCustomCommandRequest : HTTPRequest
	{
		private readonly string _command;

		public ConsoleCustomCommandRequest(string command)
		{
			_command = command;
		}

		public override string URL()
		{
			return "console/customcommand/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("cmd", _command);
			return form;
		}
	}
}
