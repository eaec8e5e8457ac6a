/*
 * Runs the guild house panel, which has two snapping tabs: Donate at index 0 and Academy at index
 * 1. Each enable opens the Donate tab, asks for a guild refresh at most every five minutes and
 * creates the badges for both bottom-menu buttons. Leaving the Donate tab, or disabling the panel,
 * marks the donation badge seen and resets the tribute slot timer.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
	public class QLGuildHousePanel : GenericPanel {
		/// <summary>
		/// Five minutes in seconds, the minimum gap between guild refresh requests.
		/// </summary>
		private const double MIN_SECONDS_BETWEEN_GUILD_REFRESH = 5.0 * 60.0;

		public enum Tabs {
			Donate = 0,
			Academy = 1
		};

		#region Members
		[SerializeField] private ScrollRectSnap _snap;
		[SerializeField] GameObject[] _menuHovers;
		[SerializeField] private QLLeagueBottomMenuButton _bottomMenuDonations;
		[SerializeField] private QLLeagueBottomMenuButton _bottomMenuAcademy;

		/// <summary>
		/// Static, so the throttle is shared by every instance of this panel.
		/// </summary>
		static double _lastGuildRefreshTs;

		int _pageIndex;
		
		private GuildAcademyBonuses _guildBonuses;
		/// <summary>
		/// Resolved on first use and kept for the panel's lifetime, the same as
		/// GuildTreasuresInstance.
		/// </summary>
		private GuildAcademyBonuses GuildBonuses {
			get{ return _guildBonuses ?? ( _guildBonuses = Di.Resolve<GuildAcademyBonuses>() ); }
		}
		
		private GuildTreasures _guildTreasures;
		private GuildTreasures GuildTreasuresInstance {
			get { return _guildTreasures ?? (_guildTreasures = Di.Resolve<GuildTreasures>()); }
		}
		#endregion
		#region MonoBehaviour
		/// <summary>
		/// Unsubscribed in OnDestroy, so drag-end events stop once the panel is destroyed.
		/// </summary>
		protected override void Awake() {
			_snap.OnDragEndIndexEvent += ScrollToIndex;
			base.Awake();
		}

		private void OnDestroy() {
			_snap.OnDragEndIndexEvent -= ScrollToIndex;
		}

		protected override void OnEnable() {
			base.OnEnable();

			OnClickDonations();

			// For example, with the last refresh at 1000, enabling at 1200 sends nothing while
			// enabling at 1300 sends a request. The stored value starts at 0, so the first enable
			// sends one as soon as the timestamp reaches 300.
			double now = Timer.Timestamp();
			if( now >= _lastGuildRefreshTs + MIN_SECONDS_BETWEEN_GUILD_REFRESH ) {
				_lastGuildRefreshTs = now;
				GameMaster.Network.SendRequest(
					new GuildGetGuildRequest( GameMaster.Hero.Stats.GuildID ), null,
					false, true );
			}
			
			// The Donate button shows an exclamation when a donation is possible, and the Academy
			// button does so when the tribute cooldown has passed.
			var config = new QLBadge.Config {
				Parent = _bottomMenuDonations.BagdeCanvas,
				Events = BadgeActions.GuildEvents(),
				ExclemationDelegate = BadgeActions.GuildDonateIsPossible
			};

			QLBadge.CreateBadge( config );
			
			var congigTributes = new QLBadge.Config {
				Parent = _bottomMenuAcademy.BagdeCanvas,
				Events = BadgeActions.GuildEvents(),
				ExclemationDelegate = BadgeActions.GuildTributeIsAfterCooldown
			};

			QLBadge.CreateBadge( congigTributes );
		}

		/// <summary>
		/// The badge is marked seen only when a donation is currently possible and it was not
		/// marked already.
		/// </summary>
		protected override void OnDisable() {
			if( GuildTreasuresInstance.CanDonateGuild() && !GameplaySettings.GuildDonationsBadgeSeen.Get() ) {
				GameplaySettings.GuildDonationsBadgeSeen.Set( true );
			}
			
			GuildBonuses.MarkTributeSlotsUnseenAndResetTimer();
			
			base.OnDisable();
		}
		#endregion
		#region Public API
		public void ScrollToTab( Tabs tab ) {
			ScrollTo( tab, true );
		}

		/// <summary>
		/// Called after a drag ends; snap is false because the scroll has already landed on that
		/// page.
		/// </summary>
		private void ScrollToIndex( int index ) {
			ScrollTo( (Tabs) index, false );
		}

		private void ScrollTo( Tabs index, bool snap ) {
			_pageIndex = (int) index;
			
			if( snap ) {
				_snap.Snap( (int) index );
			}

			// Landing on any tab other than Donate updates the badges, so simply showing the
			// Donate tab does not count as seeing it.
			if( index != Tabs.Donate ) {
				UpdateGuildHouseBadges();
			}
			
			SetMenu();
		}

		/// <summary>
		/// Raises the status-changed event on the next frame, so badge listeners read the updated
		/// seen flag.
		/// </summary>
		private void UpdateGuildHouseBadges() {
			if( GuildTreasuresInstance.CanDonateGuild() ) {
				GameplaySettings.GuildDonationsBadgeSeen.Set( true );
				GameMaster.Events.RiseNextFrame( GameEventType.GuildHouseDonateStatusChanged );
			}

			GuildBonuses.MarkTributeSlotsUnseenAndResetTimer();
		}

		/// <summary>
		/// Turns on only the hover whose index matches the current tab.
		/// </summary>
		private void SetMenu() {
			for( int i = 0; i < _menuHovers.Length; i++ ) {
				_menuHovers[i].ChangeActive( i == _pageIndex );
			}
		}

		public void OnClickDonations() {
			ScrollTo( Tabs.Donate, true );
		}

		public void OnClickAcademy() {
			ScrollTo( Tabs.Academy, true );
		}
		#endregion
	}
}
