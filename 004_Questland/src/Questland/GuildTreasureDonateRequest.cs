using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Donates to one guild house treasure; the result is in /data/guild_treasure_donate_status.
	/// </summary>
	public class GuildTreasureDonateRequest : HTTPRequest
	{
		private readonly int _treasureId;

		public GuildTreasureDonateRequest(int treasureId) : base(true)
		{
			WaitForServerResponse = true;
			_treasureId = treasureId;
		}

		public override string URL()
		{
			return "guild/treasuredonate/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("treasure_id", _treasureId.ToString());
			return form;
		}
	}
}
