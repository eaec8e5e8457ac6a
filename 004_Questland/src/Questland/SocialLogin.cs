using System;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using Zenject;

namespace Questland
{
	/// <summary>
	/// Controls platform social authentication and the reminder popup for connecting a social
	/// account. Check decides whether to authenticate, and on success UpdateSocial stores the user
	/// id and links it to the device on the server. A failed attempt postpones the next automatic
	/// try by five days. ShowSocialServiceInfo shows the reminder only after a completed login
	/// attempt and several calls, with a five-day cooldown between showings.
	/// </summary>
	public static class SocialLogin
	{
		public static event Action<bool> OnAuthenticationFinished;
		public static event Action       OnConnectDeviceRequestFinished;

		public const int    MIN_HERO_LEVEL             = 10;
		/// <summary>
		/// 5 × 24 × 3600 = 432000 seconds, which is five days.
		/// </summary>
		const        double NEXT_CHECK_SEC             = 5 * 24 * 3600;
		const        double SECONDS_BETWEEN_SHOWING_REMIND_POPUP = 5 * 24 * 3600;

		/// <summary>
		/// Set only when an Authenticate call completes, whether it succeeds or fails.
		/// </summary>
		static bool LoginFinished = false;

		/// <summary>
		/// Counts calls to ShowSocialServiceInfo that pass its earlier checks; the popup needs at
		/// least three.
		/// </summary>
		static int Checks = 0;

		/// <summary>
		/// Holds the id last sent to the server, so the same id is not sent twice unless
		/// authentication is forced.
		/// </summary>
		public static string AuthenticatedUserID = null;

		public static void Check( bool forceAuthentication = false, Action<bool> callback = null )
		{
			if( forceAuthentication )
			{
				Log.Message( MessageType.Debug, "social login: force auth" );
			}

			// Unless forced, declined checks still report false to the event and the callback, so
			// listeners always get a result.
			if( !forceAuthentication && !ShouldLogin() )
			{
				if( OnAuthenticationFinished != null )
				{
					OnAuthenticationFinished( false );
				}

				if( callback != null )
				{
					callback( false );
				}

				Log.Message( MessageType.Debug, "social login: neglected" );
				return;
			}

			// An already authenticated user reports success without calling Authenticate again,
			// and the id is then synced without forcing.
			if( !forceAuthentication && Social.localUser.authenticated )
			{
				if( OnAuthenticationFinished != null )
				{
					OnAuthenticationFinished( true );
				}

				if( callback != null )
				{
					callback( true );
				}

				Log.Message( MessageType.Debug, "social login: already authenticated" );
				UpdateSocial( false );
				return;
			}

			Log.Message( MessageType.Debug, "social login: authenticating..." );
			Social.localUser.Authenticate( ( success ) =>
			                               {
				                               LoginFinished = true;

				                               if( OnAuthenticationFinished != null )
				                               {
					                               OnAuthenticationFinished( success );
				                               }

				                               if( callback != null )
				                               {
					                               callback( success );
				                               }

				                               if( success )
				                               {
					                               // Success clears the postpone timestamp, so the next
					                               // Check is not blocked by time.
					                               GameplaySettings.SocialLoginCheckTimestamp.Set( 0 );

					                               Log.Message( MessageType.Debug, "social login: success" );

					                               UpdateSocial( forceAuthentication );
				                               }
				                               else
				                               {
					                               // Failure postpones automatic checks, for example
					                               // until now plus 432000 seconds. Forced checks
					                               // ignore this delay.
					                               double timestamp = Timer.Timestamp() + NEXT_CHECK_SEC;
					                               Log.Message( MessageType.Debug, "social login: postponed ", timestamp );
					                               GameplaySettings.SocialLoginCheckTimestamp.Set( timestamp );
				                               }
			                               } );
		}

		static void UpdateSocial( bool forceAuthentication = false )
		{
			Log.Message(MessageType.Info, "social login: UpdateSocial start");

			if( !Social.localUser.authenticated )
			{
				Log.Message(MessageType.Info, "social login: updating id - not authenticated");
				return;
			}

			string id = null;

			// The editor uses the device identifier in place of a platform user id.
			if (Application.isEditor)
			{
				Log.Message(MessageType.Info, "social loging: setting identifier as device UID in editor");
				id = SystemInfo.deviceUniqueIdentifier;
			}
			else
			{
				id = Social.localUser.id;
			}

			if( id == null )
			{
				Log.Message(MessageType.Info, "social login: identifier is null");
				return;
			}

			Log.Message(MessageType.Debug, "Setting social identifier to: " + id);

			GameplaySettings.UserID.Set( id );

			// The cached id is updated before the request is sent, so repeated calls with the same
			// id do not send again.
			if( id != AuthenticatedUserID || forceAuthentication )
			{
				Log.Message(MessageType.Info, "social login: updating id - sending");
				AuthenticatedUserID = id;
				GameMaster.Network.SendRequest( new UserConnectDeviceRequest(Device.ID, null, AuthenticatedUserID),
				                                request =>
				                                {
					                                if( OnConnectDeviceRequestFinished != null )
					                                {
						                                OnConnectDeviceRequestFinished();
					                                }
				                                } );
			}
			else
			{
				Log.Message(MessageType.Info, "social login: updating id - same");
			}
		}

		static bool ShouldLogin()
		{
			// A postpone timestamp in the future blocks login attempts.
			if( GameplaySettings.SocialLoginCheckTimestamp.Get() > Timer.Timestamp() )
			{
				Log.Message( MessageType.Debug, "social login rejected: timestamp" );
				return( false );
			}

			// A hero qualifies when none has been created yet, or when it is at least level 10, or
			// when it has any premium purchase.
			bool heroQualifies = !GameplaySettings.HeroCreated.Get() || (GameMaster.Hero.Stats.Level >= MIN_HERO_LEVEL || GameMaster.Hero.Stats.PremiumPurchased > 0);

			if( !heroQualifies )
			{
				Log.Message( MessageType.Debug, "social login rejected: stats" );
			}

			return( heroQualifies );
		}

		public static void ShowSocialServiceInfo()
		{
			if( !GameMaster.Flags.IsGameCenterRemindPopupEnabled )
			{
				return;
			}

			int heroLvl = GameMaster.World.Hero.Data.Level;
			if( heroLvl < SocialLogin.MIN_HERO_LEVEL )
			{
				return;
			}

			if( !LoginFinished )
			{
				return;
			}

			if( IsLoggedInAndHaveAssignedHero() )
			{
				return;
			}

			// The counter is pre-incremented, so the first two calls that reach this point return
			// and the third can continue.
			if( ++Checks < 3 )
			{
				return;
			}

			double currenttimestamp        = Timer.Timestamp();
			// Example: if the popup was last shown at time T, it can show again only once now is
			// at least T plus 432000.
			double remindgamecentertimestamp = GameplaySettings.LastGameCenterCheckTimestamp.Get() + SECONDS_BETWEEN_SHOWING_REMIND_POPUP;
			
			if( remindgamecentertimestamp > currenttimestamp )
			{
				return;
			}

			GLog.Info( "Showing gamecenter reminder" );
			// Stores the time before showing the popup, which starts the next cooldown.
			GameplaySettings.LastGameCenterCheckTimestamp.Set( currenttimestamp );

			PopupManager.Instance.ShowPopup( PopupType.GameCenterConnectRemindPopup );
		}

		public static bool IsLoggedInAndHaveAssignedHero()
		{
			bool isCurrentHeroGameCenterConnected = GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero();
			bool isOldHeroGamecenterConnected     = GameMaster.World.PlayerHeroes.OldHeroIsGameCenterHero();

			// Needs an authenticated user and either the current hero or the old hero linked to
			// the social account.
			if( Social.localUser.authenticated && ( isCurrentHeroGameCenterConnected || isOldHeroGamecenterConnected ) )
			{
				return( true );
			}

			return( false );
		}
	}
}
