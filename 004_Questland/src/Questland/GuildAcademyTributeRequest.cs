using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Pays one tribute (its number in the bonus's tribute list: 1 is gold, then the items) towards
	/// the next level of a guild academy attribute; the result is in /data/guild_tribute_status.
	/// </summary>
	public class GuildAcademyTributeRequest : HTTPRequest
	{
		private readonly string _attribute;
		private readonly int _number;

		public GuildAcademyTributeRequest(string attribute, int number) : base(true)
		{
			WaitForServerResponse = true;
			_attribute = attribute;
			_number = number;
		}

		public override string URL()
		{
			return "guild/academytribute/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("attribute", _attribute ?? string.Empty);
			form.AddField("number", _number.ToString());
			return form;
		}
	}
}
