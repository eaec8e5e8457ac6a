/*
 * Displays one guild in a preview panel: its text fields, flag, banners, apply button and a grid
 * of member slots grouped under rank headers. Setup stores the guild, fills the fields, hides
 * every cached slot and restarts a coroutine that refills the grid over several frames. Guild and
 * member-info events call Setup again with the stored guild, so a successful join request, which
 * raises one of those events, redraws the panel. Slots and headers are created from templates on
 * demand and reused across calls.
 */
namespace Questland
{
	using System.Collections;
	using System.Collections.Generic;
	using Tornelia.Stone.Extensions;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class QLGuildPreviewBehaviour : ExtendedMonoBehaviour
	{
		[Space(10f)]
		[Header("Guild Preview")]
		[SerializeField] TextMeshProUGUI _title = null;
		[SerializeField] TextMeshProUGUI _name = null;
		[SerializeField] TextMeshProUGUI _country = null;
		[SerializeField] TextMeshProUGUI _description = null;
		[SerializeField] TextMeshProUGUI _level = null;
		[SerializeField] TextMeshProUGUI _power = null;
		[SerializeField] TextMeshProUGUI _type = null;
		[SerializeField] TextMeshProUGUI _membersValue = null;
		[SerializeField] QLButtonLoader _applyButton = null;
		[SerializeField] QLFlagComponent _flagComponent = null;
		[SerializeField] Transform _bannerSmallParent = null;
		[SerializeField] Transform _bannerBigParent = null;

		[Header("Requirements")]
		[SerializeField] private TextMeshProUGUI _reqHeroLevel;
		[SerializeField] private TextMeshProUGUI _reqHeroPower;
		[SerializeField] private TextMeshProUGUI _reqVipLevel;
		[SerializeField] private GuildRequirementWidget _reqWidget;

		[Space(10f)]
		[Header("Members")]
		[SerializeField] TextMeshProUGUI _memberRangeTemplate = null;
		[SerializeField] QLGuildMemberSlotBehaviour _memberTemplate = null;
		[SerializeField] QLFlowLayoutGroup _grid = null;

		[SerializeField]
		TextMeshProUGUI _guildMembers = null;

		[SerializeField]
		string _guildMembersTag;
		[SerializeField]
		string _onlineMembersFormat;

		[Header("Guild rank options")]
		[SerializeField] Color _rankBrightColor;
		[SerializeField] Color _rankDarkColor;
		[SerializeField] bool _rankBrightText = false;

		/// <summary>
		/// Indices 0 through 7 never yield, so the first frame fills nine slots (0 to 8) and every
		/// later member takes one frame.
		/// </summary>
		const int SLOTS_SPAWNED_IN_FRAME = 7;

		QLGuildBannerAvatarBehaviour _bannerSmall;
		GuildBannerBehaviour _bannerBig;
		Guild _guild;
		/// <summary>
		/// Rank header labels are indexed by the member position where each header appears, so a
		/// header placed before member 5 uses slot 5.
		/// </summary>
		List<TextMeshProUGUI> _cachedRankSlots = new List<TextMeshProUGUI>();
		List<QLGuildMemberSlotBehaviour> _cachedMemberSlots = new List<QLGuildMemberSlotBehaviour>();
		Coroutine _refreshRoutine;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.GuildsUpdated, GameEventType.GuildMemberInfoChanged);

			SpawnBanners();

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GuildMemberInfoChanged:
				case GameEventType.GuildsUpdated:
					// The stored guild may be null; Setup blanks the fields in that case.
					Setup(_guild);
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// Branches are checked in order and the first match wins. Example: a hero in a guild
		/// previewing a guild with requirements gets a disabled button with the see-requirements
		/// label; a guildless hero viewing a full public guild gets a disabled guild-full label.
		/// </summary>
		public static void SetupApplyButton(Guild guild, QLButtonLoader button, bool forceShowRequirements = false)
		{
			if (button == null)
				return;

			if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.Guild))
			{
				button.gameObject.ChangeActive(false);
				return;
			}

			bool inGuild = GameMaster.Hero.Stats.GuildID > 0;
			// Parsed as (inGuild && !forceShowRequirements) || guild == null, so a null guild
			// hides the button even when forcing requirements.
			if (inGuild && !forceShowRequirements || guild == null)
			{
				button.gameObject.ChangeActive(false);
			}
			else if (inGuild && forceShowRequirements)
			{
				button.IsEnabled = false;
				button.UpdateContent(Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_SEE_REQUIREMENTS"));
			}
			else if (guild.IsFull() && !guild.IsPrivate)
			{
				button.IsEnabled = false;
				button.UpdateContent(Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_GUILD_FULL"));
			}
			else if (guild.IsRequestSend)
			{
				button.IsEnabled = false;
				button.UpdateContent(Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_WAITING"));
			}
			else if (!guild.HeroMetRequirements())
			{
				button.IsEnabled = false;
				button.UpdateContent(Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_SEE_REQUIREMENTS"));
			}
			else
			{
				button.IsEnabled = !guild.IsRequestSend;
				button.UpdateContent(guild.IsPrivate ? Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_APPLY") : Lexicon.GetByTextTag("B_GUILD_APPLY_BTN_JOIN"));
			}
		}

		public void Setup(Guild guild)
		{
			// Unity's overloaded equality makes this == null true for a destroyed component still
			// reached by an event.
			if (this == null || this.Destroyed())
				return;

			_guild = guild;

			_title.text = guild == null ? string.Empty : guild.Name;
			_name.text = guild == null ? string.Empty : Guild.FormatNameWithShortcut(_name, guild.Name, guild.Shortcut, "C4AF83FF");
			_country.text = guild == null ? string.Empty : guild.Country;
			_description.text = guild == null ? string.Empty : guild.Description;
			_level.text = guild == null ? string.Empty : guild.Level.ToString();
			_power.text = guild == null ? string.Empty : StringFormatter.StatNumber(guild.Power);

			_membersValue.text = $"{(guild == null ? 0 : guild.MembersCount)}/{(guild == null ? 0 : guild.MaxMembersCount)}";
			_type.text = guild == null ? string.Empty : guild.IsPrivate ? Lexicon.GetByTextTag("I_GUILD_TYPE_PRIVATE") : Lexicon.GetByTextTag("I_GUILD_TYPE_PUBLIC");

			if (_flagComponent != null)
				_flagComponent.Load(_guild != null ? _guild.Country : string.Empty);

			// Forcing requirements for any guild that has them gives an in-guild hero a disabled
			// see-requirements button instead of no button.
			SetupApplyButton(guild, _applyButton, guild != null && guild.HasRequirements());

			// Hiding all cached slots first lets the coroutine re-activate only as many as the new
			// guild needs.
			ResetMemberSlots();
			ResetRankSlots();

			// Stopping the previous fill keeps two coroutines from writing into the same cached
			// slots.
			if (_refreshRoutine != null)
				StopCoroutine(_refreshRoutine);
			_refreshRoutine = StartCoroutine(RefreshContent(guild));
			SetBanner();
			SetupOnlineMembers();

			// An empty member list triggers a fetch. The request uses the previewed guild's ID.
			var members = guild?.GetMembers(false);
			if (members != null && members.Count == 0)
				GameMaster.Network.SendRequest(new GuildGetGuildRequest(guild.ID));
		}

		void SetupOnlineMembers()
		{
			if (_guild == null || _guildMembers == null)
				return;

			// The format gets the tag text, online count and member count as arguments 0, 1 and 2,
			// and is used only for the hero's own guild with the online flag on.
			_guildMembers.text = _guild == null || GameMaster.Hero.Stats.GuildID != _guild.ID || !GameMaster.Flags.ShowOnlineGuildMembers?
			Lexicon.GetByTextTag(_guildMembersTag) :
			string.Format(_onlineMembersFormat, Lexicon.GetByTextTag(_guildMembersTag), _guild.GetOnlineMembers(), _guild.MembersCount);
		}

		void SpawnBanners()
		{
			if (_bannerSmallParent != null)
				_bannerSmall = ResourceLoader.CreateBannerAvatar(_bannerSmallParent);

			if (_bannerBigParent != null)
				_bannerBig = ResourceLoader.CreateBanner(_bannerBigParent);
		}

		void SetBanner()
		{
			if (_guild == null || _guild.BannerTemplateIDs.Count == 0)
				return;

			if (_bannerSmall != null)
				_bannerSmall.Setup(_guild);

			if (_bannerBig != null)
				_bannerBig.Set(_guild);
		}

		/// <summary>
		/// A header label is inserted whenever a member's rank differs from the previous member's,
		/// so grouping depends on GetMembers(true) keeping equal ranks adjacent. Moving each slot
		/// to the end of the grid keeps display order equal to processing order: ranks A, A, B give
		/// header A, member 0, member 1, header B, member 2.
		/// </summary>
		IEnumerator RefreshContent(Guild guild)
		{
			if (guild != null)
			{
				var members = guild.GetMembers(true);
				GuildRankType rankType = GuildRankType.None;

				for (int i = 0; i < members.Count; i++)
				{
					// The component can be destroyed between frames, so the fill stops before
					// touching its slots.
					if (this == null || this.Destroyed())
						yield break;

					var member = members[i];

					if (member.GuildRank != rankType)
					{
						rankType = member.GuildRank;
						TextMeshProUGUI rangeSlot = GetMemberRangeSlot(i);
						rangeSlot.text = Lexicon.GetGuildRank(member.GuildRank);
						rangeSlot.color = _rankBrightText ? _rankBrightColor : _rankDarkColor;
						rangeSlot.gameObject.ChangeActive(true);
						rangeSlot.transform.SetAsLastSibling();
						rangeSlot.alignment = TextAlignmentOptions.Center;
					}

					var memberSlot = GetMemberSlot(i);
					memberSlot.Setup(member, guild);
					memberSlot.gameObject.ChangeActive(true);
					memberSlot.transform.SetAsLastSibling();

					if (i > SLOTS_SPAWNED_IN_FRAME)
						yield return null;
				}
			}
		}

		/// <summary>
		/// Instantiates templates under the grid until the cache reaches index; index 3 with an
		/// empty cache creates four slots.
		/// </summary>
		QLGuildMemberSlotBehaviour GetMemberSlot(int index)
		{
			while (_cachedMemberSlots.Count <= index)
				_cachedMemberSlots.Add(Instantiate(_memberTemplate, _grid.transform, false));

			return _cachedMemberSlots [index];
		}

		TextMeshProUGUI GetMemberRangeSlot(int index)
		{
			while (_cachedRankSlots.Count <= index)
				_cachedRankSlots.Add(Instantiate(_memberRangeTemplate, _grid.transform, false));

			return _cachedRankSlots [index];
		}

		void ResetMemberSlots()
		{
			for (int i = 0; i < _cachedMemberSlots.Count; ++i)
				_cachedMemberSlots [i].gameObject.ChangeActive(false);
		}

		void ResetRankSlots()
		{
			for (int i = 0; i < _cachedRankSlots.Count; ++i)
				_cachedRankSlots [i].gameObject.ChangeActive(false);
		}

		/// <summary>
		/// The button is disabled while the request is pending and re-enabled in the callback
		/// either way; on failure the returned error string is shown untranslated.
		/// </summary>
		public void SendJoinRequest()
		{
			if (_guild == null)
			{
				GLog.Warning($"Tried to send {nameof(GuildSendJoinRequest)} while given guild is null");
				return;
			}

			if (!_guild.CanPerformJoinRequest())
				return;

			_applyButton.IsEnabled = false;

			_guild.SendJoinRequest((success, error) =>
			{
				_applyButton.IsEnabled = true;

				if (success)
				{
					PopupManager.Instance.HidePopup(PopupType.GuildPreview);
					GameMaster.Events.Rise(GameEventType.GuildMemberInfoChanged);
				}
				else
					AlertManager.Instance.ShowUntranslatedAlert(error);
			});
		}

		public void ShowRequiremntsWidget()
		{
			_reqWidget.Toggle(_guild);
		}

		/// <summary>
		/// Any GuildID above zero sends the hero to the guild screen, otherwise to the city.
		/// </summary>
		public void OnClickExit()
		{
			var gs = GameMaster.Switcher;
			bool inGuild = GameMaster.Hero.Stats.GuildID > 0;
			if (inGuild)
			{
				gs.ShowScreen(SceneSwitcher.GameplayScreen.Guild);
			}
			else
			{
				gs.ShowScreen(SceneSwitcher.GameplayScreen.City);
			}
		}
	}
}
