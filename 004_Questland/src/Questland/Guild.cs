using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DataEntity;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// One guild from the synced guild list (/data/guilds_list/ID): its profile, members, join
	/// requests, academy levels and tributes, banner, and the rank rules for managing it. Every
	/// action is sent to the server and answered through the guild's status nodes.
	/// </summary>
	public class Guild : InfoEntityData
	{
		/// <summary>Colours of the [SHORTCUT] prefix on light and on dark backgrounds.</summary>
		public const string SHORTCUT_COLOR_LIGHT = "E8D2A6";
		public const string SHORTCUT_COLOR_DARK = "7A5D2E";

		private const string GUILD_JOIN_SEND_STATUS = "guild_join_send_status";
		private const string GUILD_JOIN_HANDLE_STATUS = "guild_join_handle_status";
		private const string GUILD_EDIT_MEMBER_STATUS = "guild_edit_member_status";
		private const string GUILD_REMOVE_MEMBER_STATUS = "guild_remove_member_status";
		private const string GUILD_OWNERSHIP_STATUS = "guild_ownership_status";
		private const string GUILD_TRIBUTE_STATUS = "guild_tribute_status";

		/// <summary>A member active within this many seconds counts as online.</summary>
		private const double ONLINE_SECONDS = 60.0;

		private readonly Guilds _guilds;

		internal Guild(InterEntity entity, Guilds guilds)
			: base(entity)
		{
			_guilds = guilds;
		}

		public int ID => InterEntity.Value<int>(Entity, false, "id");

		public string Name => InterEntity.Value<string>(Entity, false, "name");

		public string Shortcut => InterEntity.Value<string>(Entity, false, "sname");

		public string Description => InterEntity.Value<string>(Entity, false, "desc");

		public string Country => InterEntity.Value<string>(Entity, false, "country");

		public int Level => InterEntity.Value<int>(Entity, false, "level");

		public int Power => InterEntity.Value<int>(Entity, false, "power");

		/// <summary>Experience gathered towards the next guild level.</summary>
		public int Expirence => InterEntity.Value<int>(Entity, false, "exp");

		public bool IsPrivate => InterEntity.Value<bool>(Entity, false, "private");

		/// <summary>The member count the server reports; search results carry no member list.</summary>
		public int MembersCount
		{
			get
			{
				int count = InterEntity.Value<int>(Entity, false, "members_count");
				return count > 0 ? count : new InterEntity(Entity, false, "members").ChildrenCount();
			}
		}

		public int MaxMembersCount => InterEntity.Value<int>(Entity, false, "max_members");

		public int ReqMinHeroLevel => InterEntity.Value<int>(Entity, false, "req_hero_level");

		/// <summary>Stored as full power (the create screen multiplies its slider value).</summary>
		public int ReqMinHeroPower => InterEntity.Value<int>(Entity, false, "req_hero_power");

		public int ReqMinVipLevel => InterEntity.Value<int>(Entity, false, "req_vip_level");

		/// <summary>Seconds until the hero may donate to the guild house again.</summary>
		public int SecondsToCanDonate => InterEntity.Value<int>(Entity, false, "donate_cooldown");

		public int BoardLastEditTimestamp => InterEntity.Value<int>(Entity, false, "board_edited_at");

		/// <summary>True once the hero has an open join request to this (private) guild.</summary>
		public bool IsRequestSend => InterEntity.Value<bool>(Entity, false, "request_sent");

		/// <summary>
		/// The server tells whether the owner was active recently enough to keep the guild; only an
		/// inactive owner may be dismissed. Without the flag the owner counts as active.
		/// </summary>
		public bool GuildMasterIsActive
		{
			get
			{
				var flag = new InterEntity(Entity, false, "owner_active");
				return !flag.IsValid || flag.Value<bool>();
			}
		}

		/// <summary>The template ids the banner is made of, one per banner part.</summary>
		public List<int> BannerTemplateIDs => InterEntity.GetChildren(Entity, e => e.Value<int>(), "banner");

		/// <summary>Banner templates the guild bought in addition to the free ones.</summary>
		public List<int> CollectedBannerTemplateIDs => InterEntity.GetChildren(Entity, e => e.Value<int>(), "collected_banners");

		#region Members

		/// <summary>The member with the hero id; null when the hero is not in the guild (or not loaded).</summary>
		public HeroInfo GetMember(int heroId)
		{
			List<HeroInfo> members = GetMembers(false);
			for (int i = 0; i < members.Count; i++)
			{
				if (members[i].ID == heroId)
				{
					return members[i];
				}
			}

			return null;
		}

		/// <param name="sorted">Ordered by rank, then power, then last activity.</param>
		/// <param name="excludeMe">Leaves the local hero out.</param>
		public List<HeroInfo> GetMembers(bool sorted, bool excludeMe = false)
		{
			List<HeroInfo> members = InterEntity.GetChildren(Entity, e => new HeroInfo(e), "members");
			if (excludeMe)
			{
				int myId = (int)GameMaster.Hero.ID;
				members.RemoveAll(m => m.ID == myId);
			}

			if (sorted)
			{
				members.SortList(HeroInfo.SortingType.RankPriority);
			}

			return members;
		}

		public int GetOnlineMembers()
		{
			double now = Timer.Timestamp();
			int online = 0;
			List<HeroInfo> members = GetMembers(false);
			for (int i = 0; i < members.Count; i++)
			{
				if (now - members[i].LastActiveTimestamp < ONLINE_SECONDS)
				{
					online++;
				}
			}

			return online;
		}

		public bool IsFull()
		{
			return MaxMembersCount > 0 && MembersCount >= MaxMembersCount;
		}

		/// <summary>Higher for higher ranks: owner 3, officer 2, member 1, none 0.</summary>
		public static int GetRankPriority(GuildRankType rank)
		{
			switch (rank)
			{
				case GuildRankType.Owner:
					return 3;
				case GuildRankType.Officer:
					return 2;
				case GuildRankType.Member:
					return 1;
				default:
					return 0;
			}
		}

		private GuildRankType MyRank()
		{
			HeroInfo me = GetMember((int)GameMaster.Hero.ID);
			return me == null ? GuildRankType.None : me.GuildRank;
		}

		#endregion

		#region Rules

		/// <summary>Owners and officers answer join requests.</summary>
		public bool CanHandleJoinRequest(out string error)
		{
			return IsAtLeast(GuildRankType.Officer, out error);
		}

		/// <summary>Only the owner edits the name, description, type, country and requirements.</summary>
		public bool CanEditGuildProfile(out string error)
		{
			return IsAtLeast(GuildRankType.Owner, out error);
		}

		/// <summary>Owners and officers promote, demote and remove members and send notifications.</summary>
		public bool CanEditGuildMembers(out string error)
		{
			return IsAtLeast(GuildRankType.Officer, out error);
		}

		private bool IsAtLeast(GuildRankType rank, out string error)
		{
			if (GetRankPriority(MyRank()) < GetRankPriority(rank))
			{
				error = Lexicon.GetByTextTag("I_GUILD_NO_PERMISSION");
				return false;
			}

			error = null;
			return true;
		}

		/// <summary>
		/// Anyone may leave, except the owner while others remain (ownership must pass first).
		/// Removing someone else needs an officer or owner who outranks that member.
		/// </summary>
		public bool AreRemoveMemberRequirementsMet(int heroId, out string error)
		{
			HeroInfo target = GetMember(heroId);
			if (target == null)
			{
				error = Lexicon.GetByTextTag("I_GUILD_NOT_A_MEMBER");
				return false;
			}

			if (heroId == (int)GameMaster.Hero.ID)
			{
				if (target.GuildRank == GuildRankType.Owner && MembersCount > 1)
				{
					error = Lexicon.GetByTextTag("I_GUILD_OWNER_CANNOT_LEAVE");
					return false;
				}

				error = null;
				return true;
			}

			if (!CanEditGuildMembers(out error))
			{
				return false;
			}

			if (GetRankPriority(MyRank()) <= GetRankPriority(target.GuildRank))
			{
				error = Lexicon.GetByTextTag("I_GUILD_NO_PERMISSION");
				return false;
			}

			error = null;
			return true;
		}

		/// <summary>
		/// A member's rank changes only by someone who outranks both the member's current and new
		/// rank, never on oneself, never to the same rank; ownership goes through GiveOwnership.
		/// </summary>
		public bool AreEditMemberRequirementsMet(int heroId, GuildRankType newRank, out string error)
		{
			HeroInfo target = GetMember(heroId);
			if (target == null)
			{
				error = Lexicon.GetByTextTag("I_GUILD_NOT_A_MEMBER");
				return false;
			}

			if (!CanEditGuildMembers(out error))
			{
				return false;
			}

			int myPriority = GetRankPriority(MyRank());
			if (heroId == (int)GameMaster.Hero.ID || newRank == GuildRankType.Owner || newRank == GuildRankType.None ||
			    newRank >= GuildRankType.COUNT || newRank == target.GuildRank ||
			    myPriority <= GetRankPriority(target.GuildRank) || myPriority <= GetRankPriority(newRank))
			{
				error = Lexicon.GetByTextTag("I_GUILD_NO_PERMISSION");
				return false;
			}

			error = null;
			return true;
		}

		/// <summary>Only the owner hands the guild over, to another member.</summary>
		public bool CanGiveOwnership(int heroId, out string error)
		{
			if (!IsAtLeast(GuildRankType.Owner, out error))
			{
				return false;
			}

			if (heroId == (int)GameMaster.Hero.ID || GetMember(heroId) == null)
			{
				error = Lexicon.GetByTextTag("I_GUILD_NOT_A_MEMBER");
				return false;
			}

			return true;
		}

		/// <summary>Whether the guild asks anything of those who join.</summary>
		public bool HasRequirements()
		{
			return ReqMinHeroLevel > 0 || ReqMinHeroPower > 0 || ReqMinVipLevel > 0;
		}

		public bool HeroMetRequirements()
		{
			var stats = GameMaster.Hero.Stats;
			return stats.Level >= ReqMinHeroLevel && stats.HeroPower >= ReqMinHeroPower && stats.VipStatus >= ReqMinVipLevel;
		}

		/// <summary>
		/// A hero outside any guild may apply once to a guild whose requirements they meet; a public
		/// guild must also have room. A refusal is shown to the player.
		/// </summary>
		public bool CanPerformJoinRequest()
		{
			string error = null;
			if (GameMaster.Hero.Stats.GuildID > 0)
			{
				error = "I_GUILD_ALREADY_IN_GUILD";
			}
			else if (IsRequestSend)
			{
				error = "B_GUILD_APPLY_BTN_WAITING";
			}
			else if (IsFull() && !IsPrivate)
			{
				error = "B_GUILD_APPLY_BTN_GUILD_FULL";
			}
			else if (!HeroMetRequirements())
			{
				error = "B_GUILD_APPLY_BTN_SEE_REQUIREMENTS";
			}

			if (error != null)
			{
				AlertManager.Instance.ShowAlert(error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The hero's level, VIP level and gold must reach what the game config asks to found a
		/// guild; the first missing one is shown.
		/// </summary>
		public static bool CreateRequirementsMet()
		{
			var config = GameMaster.World.Config;
			var stats = GameMaster.Hero.Stats;
			if (stats.Level < config.GuildCreateLevelRequired())
			{
				AlertManager.Instance.ShowUntranslatedAlert(Lexicon.GetByTextTag("I_GUILD_CREATE_REQ_LEVEL", config.GuildCreateLevelRequired()));
				return false;
			}

			if (stats.VipStatus < config.GuildCreateVipRequired())
			{
				AlertManager.Instance.ShowUntranslatedAlert(Lexicon.GetByTextTag("I_GUILD_CREATE_REQ_VIP", config.GuildCreateVipRequired()));
				return false;
			}

			if (!stats.Money.IsEnough(new Currency(config.GuildCreateGoldCost(), 0)))
			{
				AlertManager.Instance.ShowUntranslatedAlert(Lexicon.GetByTextTag("I_NOT_ENOUGH_GOLD"));
				return false;
			}

			return true;
		}

		/// <summary>The join requirements as lines; power is given in thousands as on the slider.</summary>
		public static string GetRequirementsList(int minHeroLevel, int minHeroPower, int minVipLevel)
		{
			var sb = new StringBuilder();
			if (minHeroLevel > 0)
			{
				sb.AppendLine(Lexicon.GetByTextTag("I_GUILD_REQ_HERO_LEVEL", minHeroLevel));
			}

			if (minHeroPower > 0)
			{
				sb.AppendLine(Lexicon.GetByTextTag("I_GUILD_REQ_HERO_POWER", StringFormatter.BigNumberSymbolicated(minHeroPower * 1000)));
			}

			if (minVipLevel > 0)
			{
				sb.AppendLine(Lexicon.GetByTextTag("I_GUILD_REQ_VIP_LEVEL", minVipLevel));
			}

			return sb.Length == 0 ? Lexicon.GetByTextTag("I_GUILD_NO_REQUIREMENTS") : sb.ToString().TrimEnd();
		}

		/// <summary>Forgets the board seen in an earlier guild, so a new guild's board shows as new.</summary>
		public static void ResetBoardSettings()
		{
			GameplaySettings.LastGuildBoardUpdateTimestamp.Set(0);
			GameplaySettings.GuildBoard.Set(string.Empty);
		}

		#endregion

		#region Join requests

		public List<HeroInfo> GetJoinRequests()
		{
			return InterEntity.GetChildren(Entity, e => new HeroInfo(e), "join_requests");
		}

		public int JoinRequestsCount()
		{
			return new InterEntity(Entity, false, "join_requests").ChildrenCount();
		}

		public void SendJoinRequest(DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildSendJoinRequest(ID),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_JOIN_SEND_STATUS));
		}

		public void HandleJoinRequest(int heroId, bool accept, DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildHandleJoinRequest(ID, heroId, accept),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_JOIN_HANDLE_STATUS));
		}

		#endregion

		#region Member actions

		/// <summary>
		/// Sends the new rank as asked; the server refuses a rank the sender may not give. Asking for
		/// owner hands the guild over.
		/// </summary>
		public void EditMember(int heroId, GuildRankType rank, DataRoot.NetworkActionDelegate actionDelegate)
		{
			if (rank == GuildRankType.Owner)
			{
				GiveOwnership(heroId, actionDelegate);
				return;
			}

			GameMaster.Network.SendRequest(new GuildEditMemberRequest(ID, heroId, rank),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_EDIT_MEMBER_STATUS));
		}

		/// <summary>Removing oneself is leaving the guild.</summary>
		public void RemoveMember(int heroId, DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildRemoveMemberRequest(ID, heroId),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_REMOVE_MEMBER_STATUS));
		}

		public void GiveOwnership(int heroId, DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildEditMemberRequest(ID, heroId, GuildRankType.Owner),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_OWNERSHIP_STATUS));
		}

		#endregion

		#region Academy

		/// <summary>The guild's level in an academy attribute ("damage", "hp" …); 0 when never raised.</summary>
		public int GetAttributeLevel(string attribute)
		{
			return InterEntity.Value<int>(Entity, false, "academy", attribute);
		}

		/// <summary>
		/// Amounts paid so far into each tribute slot of the attribute's next level, in slot order
		/// (gold first, then the items).
		/// </summary>
		public List<int> GetTributeAmounts(string attribute)
		{
			return InterEntity.GetChildren(Entity, e => e.Value<int>(), "tributes", attribute);
		}

		internal static void SendTribute(string attribute, int number, DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildAcademyTributeRequest(attribute, number),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_TRIBUTE_STATUS));
		}

		#endregion

		#region Banner

		/// <summary>The banner templates of a part the guild may use: the free ones and the ones it bought.</summary>
		public List<uint> GetAvailableBannerTemplates(GearItem.BannerPart part)
		{
			List<uint> list = GameMaster.World.ItemTemplates.GetGuildBannerAvailableItems(part);
			List<int> collected = CollectedBannerTemplateIDs;
			for (int i = 0; i < collected.Count; i++)
			{
				uint id = (uint)collected[i];
				ItemTemplateData.BannerInfo banner = GetBannerInfo(id);
				if (banner != null && banner.Part == part && !list.Contains(id))
				{
					list.Add(id);
				}
			}

			return list;
		}

		private static ItemTemplateData.BannerInfo GetBannerInfo(uint templateId)
		{
			var templates = GameMaster.World.ItemTemplates;
			if (templateId == 0 || !templates.HasTemplate(templateId))
			{
				return null;
			}

			ItemTemplate template = templates.GetTemplate(templateId);
			return template == null || template.Data == null ? null : template.Data.Banner;
		}

		/// <summary>
		/// The bundle holding a banner template's pictures (the template's first graphics id) and
		/// the part it draws; an unknown template gives 0 and BannerPart.Unknown.
		/// </summary>
		public static int GetBannerBundleFromTemplate(int templateId, out GearItem.BannerPart part)
		{
			ItemTemplateData.BannerInfo banner = templateId > 0 ? GetBannerInfo((uint)templateId) : null;
			if (banner == null)
			{
				part = GearItem.BannerPart.Unknown;
				return 0;
			}

			part = banner.Part;
			// AvatarIDs maps each picture's bundle (graphics) id to the picture's name; the lowest id
			// is the part's bundle.
			int bundle = 0;
			if (banner.AvatarIDs != null)
			{
				foreach (int id in banner.AvatarIDs.Keys)
				{
					if (bundle == 0 || id < bundle)
					{
						bundle = id;
					}
				}
			}

			return bundle;
		}

		/// <summary>
		/// The three banner colours: shape colour 1, shape colour 2, symbol colour, each taken from
		/// the chosen colour template; white where none is chosen.
		/// </summary>
		public static Color[] GetBannerColorsFromTemplates(List<int> templateIds)
		{
			var colors = new[] { Color.white, Color.white, Color.white };
			if (templateIds == null)
			{
				return colors;
			}

			for (int i = 0; i < templateIds.Count; i++)
			{
				ItemTemplateData.BannerInfo banner = templateIds[i] > 0 ? GetBannerInfo((uint)templateIds[i]) : null;
				if (banner == null)
				{
					continue;
				}

				int slot = banner.Part == GearItem.BannerPart.ShapeColor1 ? 0
					: banner.Part == GearItem.BannerPart.ShapeColor2 ? 1
					: banner.Part == GearItem.BannerPart.SymbolColor ? 2 : -1;
				if (slot >= 0)
				{
					colors[slot] = banner.Color;
				}
			}

			return colors;
		}

		/// <summary>
		/// A layer picture's colour slot, written in its name as "_c1", "_c2" …; -1 when the name has
		/// none (the layer keeps its own colours).
		/// </summary>
		public static int GetColorIndex(string graphicName)
		{
			if (string.IsNullOrEmpty(graphicName))
			{
				return -1;
			}

			string name = graphicName.ToLowerInvariant();
			int at = name.LastIndexOf("_c", StringComparison.Ordinal);
			while (at >= 0)
			{
				int end = at + 2;
				while (end < name.Length && char.IsDigit(name[end]))
				{
					end++;
				}

				if (end > at + 2 && (end == name.Length || !char.IsLetterOrDigit(name[end])))
				{
					return int.Parse(name.Substring(at + 2, end - at - 2), CultureInfo.InvariantCulture);
				}

				at = at == 0 ? -1 : name.LastIndexOf("_c", at - 1, StringComparison.Ordinal);
			}

			return -1;
		}

		/// <summary>The tint of a layer: its colour slot (1-based) in colors, white otherwise.</summary>
		public static Color GetBannerLayerColor(string graphicName, Color[] colors)
		{
			int index = GetColorIndex(graphicName);
			if (colors == null || index < 1 || index > colors.Length)
			{
				return Color.white;
			}

			return colors[index - 1];
		}

		/// <summary>
		/// Draw order of a banner layer by the part named in its picture's name: stick, shape,
		/// crown, symbol; a coloured layer lies above the plain one of its part.
		/// </summary>
		public static int GetBannerPartSortingOrder(string graphicName)
		{
			if (string.IsNullOrEmpty(graphicName))
			{
				return 0;
			}

			string name = graphicName.ToLowerInvariant();
			int order = name.Contains("symbol") ? 30 : name.Contains("crown") ? 20 : name.Contains("shape") ? 10 : 0;
			return order + Math.Max(0, GetColorIndex(name));
		}

		#endregion

		/// <summary>
		/// "[SHORT] Name" with the shortcut coloured (hex colour without '#'), when the game shows
		/// guild shortcuts and the hero has one; the label, if given, is switched to rich text.
		/// </summary>
		public static string FormatNameWithShortcut(TMP_Text label, string name, string shortcut, string color)
		{
			if (string.IsNullOrEmpty(shortcut) || !GameMaster.Flags.ShowGuildShortcuts)
			{
				return name ?? string.Empty;
			}

			if (label != null)
			{
				label.richText = true;
			}

			return string.IsNullOrEmpty(color)
				? $"[{shortcut}] {name}"
				: $"<color=#{color}>[{shortcut}]</color> {name}";
		}
	}
}
