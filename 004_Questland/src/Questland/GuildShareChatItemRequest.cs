using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Shares an item the hero got (template, amount and where it came from) in the guild chat.
	/// </summary>
	public class GuildShareChatItemRequest : HTTPRequest
	{
		private readonly uint _templateId;
		private readonly int _amount;
		private readonly string _source;

		public GuildShareChatItemRequest(uint templateId, int amount, string source) : base(true)
		{
			WaitForServerResponse = true;
			_templateId = templateId;
			_amount = amount;
			_source = source;
		}

		public override string URL()
		{
			return "guild/sharechatitem/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("tpl_id", _templateId.ToString());
			form.AddField("amount", _amount.ToString());
			form.AddField("source", _source ?? string.Empty);
			return form;
		}
	}
}
