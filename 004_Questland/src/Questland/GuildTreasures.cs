/*
 * Builds GuildTreasure objects from the static guild treasure data. That data is keyed by each
 * child's "no" field instead of its index. CanDonateGuild decides whether the hero's guild
 * donation is available and not yet seen.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland {
	public class GuildTreasures {
		private const string STATIC_GUILD_TREASURE = "static_guild_treasure";
		private const string GUILD_TREASURE_STATUS = "guild_treasure_donate_status";

		[Inject]
		public GuildTreasures( IDataRoot root ) {
			// This makes child keys the treasure numbers, which GetAll converts to ints and Get
			// uses directly as the id.
			root.Policies.Add( DataRoot.CreatePolicyPath( STATIC_GUILD_TREASURE ),
				new DataEntity.Policy( new DataEntity.Policy.ChildKeyInsteadOfIndex( "no" ) ) );
		}

		/// <summary>
		/// Returns null and logs a warning when no treasure exists for the id.
		/// </summary>
		public GuildTreasure Get( int id ) {
			var dataEntity = new DataEntity.InterEntity( false, "data", STATIC_GUILD_TREASURE, id );
			if( dataEntity.IsValid ) {
				return new GuildTreasure( dataEntity, id );
			}

			GLog.Warning( "cannot find guild treasure", "treasure id: ", id,
				"\nmy: ", GameMaster.Hero.Stats.GuildID == id );
			return null;
		}

		/// <summary>
		/// Always returns a list, which is empty when the data has no children.
		/// </summary>
		public List<GuildTreasure> GetAll() {
			var dataEntity = new DataEntity.InterEntity( false, "data", STATIC_GUILD_TREASURE );
			List<GuildTreasure> children =
				dataEntity.GetMyChildrenWithKeys( ( entity, key ) =>
					new GuildTreasure( entity, Converter.ConvertToObject<int>( key ) ) );

			var result = new List<GuildTreasure>();
			if( children == null ) {
				return result;
			}

			for( int i = 0; i < children.Count; i++ ) {
				result.Add( children[i] );
			}

			return result;
		}

		private bool GuildDonateBadgeUnseen() {
			return !GameplaySettings.GuildDonationsBadgeSeen.Get();
		}

		/// <summary>
		/// Returns false when the hero has no guild, the guild cannot be resolved, or any
		/// treasure's donate bit is already set.
		/// </summary>
		public bool CanDonateGuild() {
			var guildId = GameMaster.Hero.Stats.GuildID;
			if( guildId == 0 ) {
				return false;
			}

			var guild = Di.Resolve<Guilds>().GetGuild( guildId, true );
			if( guild == null ) {
				return false;
			}

			var guildTreasures = GetAll();
			for( int i = 0; i < guildTreasures.Count; i++ ) {
				if( guildTreasures[i].IsDonateDone() ) {
					return false;
				}
			}

			// Beyond the checks above, the donation badge must not have been seen and the guild's
			// donate cooldown must be zero or less.
			return GuildDonateBadgeUnseen() && !(guild.SecondsToCanDonate > 0);
		}
	}
}
