/*
 * Represents one guild treasure donation tier, whose costs and rewards are read from a data
 * entity. It checks the hero's currency, VIP level and donation bits, and sends the donate
 * request. Donate runs CanDonate with alerts first and only then sends the request. The result is
 * handled through the guild_treasure_donate_status path.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Questland {
	public class GuildTreasure : InfoEntityData {
		/// <summary>
		/// Supplied by the caller rather than read from the entity, because the entity key itself
		/// is the treasure number.
		/// </summary>
		private int _id;

		public GuildTreasure( DataEntity.InterEntity entity, int id ) : base( entity ) {
			_id = id;
		}

		public int ID {
			get { return _id; }
		}

		public int RequiredGold {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "req_gold" ); }
		}

		public int RequiredPremium {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "req_premium" ); }
		}

		public int RequiredVip {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "req_vip" ); }
		}

		public int RewardGuildExp {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "reward_gexp" ); }
		}

		public int RewardFame {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "reward_fame" ); }
		}

		public int RewardCurrency {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, "reward_cur" ); }
		}
		
		/// <summary>
		/// Creates three reward items in a fixed order: guild experience, fame, then guild
		/// currency, each using its configured template.
		/// </summary>
		public List<GearItem> GetRewards() {
			return new List<GearItem>() {
				GearItem.CreateItem( GameMaster.World.Config.GuildExpTplId, RewardGuildExp ),
				GearItem.CreateItem( GameMaster.World.Config.GuildFameTplId, RewardFame ),
				GearItem.CreateItem( GameMaster.World.Config.GuildCurrencyTplId, RewardCurrency ),
			};
		}

		/// <summary>
		/// Tests bit ID-1 of the hero's treasure bits. For example, ID 3 gives the mask 1 &lt;&lt;
		/// 2 = 4, so it is done when bit value 4 is set.
		/// </summary>
		public bool IsDonateDone() {
			return ( GameMaster.Hero.Stats.GuildTresureBits & ( 1 << ( ID - 1 ) ) ) > 0;
		}

		public bool HasRequiredVip() {
			return GameMaster.Hero.Stats.VipStatus >= RequiredVip;
		}

		/// <summary>
		/// Checks gold and premium together, unlike HasRequiredGold and HasRequiredPremium, which
		/// each check one currency.
		/// </summary>
		public bool HasRequiredCurrency() {
			var currency = new Currency( RequiredGold, RequiredPremium );
			return HeroActivity.HasEnoughMoney( currency, null, null, "guild-donate");
		}
		
		public bool HasRequiredGold() {
			return GameMaster.Hero.Stats.Money.IsEnough( RequiredGold, 0 );
		}

		public bool HasRequiredPremium() {
			return GameMaster.Hero.Stats.Money.IsEnough( 0, RequiredPremium );
		}

		/// <summary>
		/// Checks currency before VIP, so when both are missing only the currency alert is shown.
		/// </summary>
		public bool CanDonate( bool showAlert = false ) {
			if( !HasRequiredCurrency() ) {
				if( showAlert ) {
					AlertManager.Instance.ShowAlert( "I_NOT_ENOUGH_CURRENCY" );
				}

				return false;
			}

			if( !HasRequiredVip() ) {
				if( showAlert ) {
					AlertManager.Instance.ShowAlert( "I_REQUIRED_VIP_LEVEL", RequiredVip );
				}

				return false;
			}

			return true;
		}

		public bool Donate( DataRoot.NetworkActionDelegate onFinish ) {
			if( !CanDonate( true ) ) return false;

			// The return status is read from the data tree once the response arrives, and onFinish
			// is passed on to that handler.
			GameMaster.Network.SendRequest( new GuildTreasureDonateRequest( ID ), request => {
				DataRoot.HandleReturnStatus( onFinish, "data", "guild_treasure_donate_status" );
			} );

			// True only means the request was sent, not that the donation succeeded.
			return true;
		}

		/// <summary>
		/// Shows the reward locally from GetRewards, without any network call.
		/// </summary>
		public void CollectRewards() {
			var rewards = GetRewards();
			Reward reward = new Reward();
			reward.AddCustomItems( rewards );
			reward.Show( null );
		}
	}
}
