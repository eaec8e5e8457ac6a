/*
 * Controls the guild selection panel, a snapping two-page scroll. Page 0 is the guild list and
 * page 1 is the hero's own guild preview. Guild events drive Setup, which rebuilds the preview,
 * toggles buttons by guild membership and refreshes scroll and refresh-button state. Joining a
 * guild while the panel is open scrolls to page 1 after a short delay. The refresh button stays
 * dimmed while a search filter is active or a search is pending. The guild management widget is
 * opened and closed through ShowGuildManagement, which keeps its switch in step.
 */
using System.Collections.Generic;
using Tornelia.Stone.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class QLGuildChoicePanelBehaviour : GenericPanel {
		[Header("Scroll and menu")]
		[SerializeField] private ScrollRectSnap _snap;
		[SerializeField] private List<Image> _menuHovers;
		[SerializeField] List<QLBlinkAndBump> _blinkAndBumpObjects;
		[SerializeField] private ScrollRect _scroll;
		[SerializeField] private Transform _guildListContent;
		[SerializeField] private Transform _guildPreviewContent;
		[SerializeField] private QLGuildSearchBehviour _guildSearchBehaviour;

		[Header("Buttons")] [SerializeField] private GameObject _buttonCreateGuild;
		[SerializeField] private GameObject _buttonGuildProfile;
		[SerializeField] private GameObject _pageGuildProfile;
		[SerializeField] private SwitchBehaviour _switchManageGuild;
		[SerializeField] private GameObject _buttonRefreshGuildList;
		[SerializeField] private GameObject _buttonRefreshGuildListDimmer;

		[Space(10)]
		[Header("Badges")]
		[SerializeField] private Transform _joinRequestsBadge;
		
		[Header("Prefabs")]
		[SerializeField] private GameObject _guildPreviewPrefab;

		[Header("Others")]
		[SerializeField] private QLManageGuild _manageGuild;

		/// <summary>
		/// Created lazily the first time the hero is in a guild, then reused and only hidden or
		/// shown afterwards.
		/// </summary>
		private QLGuildPreviewBehaviour _guildPreview;
		private int _currentPageIndex;
		/// <summary>
		/// Recorded on enable so OnGuildUpdated can spot the move from no guild to a guild.
		/// </summary>
		private bool _wasInGuild;
		/// <summary>
		/// Set by the search button and cleared on the next guild update; while it is set, refresh
		/// clicks are ignored.
		/// </summary>
		private bool _searchInProgress;
		
		
		/// <summary>
		/// Subscribes to guild events and to drag-end before base.Awake, so both are wired before
		/// the base panel runs.
		/// </summary>
		protected override void Awake() {
			ListenToEvents( GameEventType.GuildsUpdated, GameEventType.GuildMemberInfoChanged, GameEventType.GuildMasterChanged );
			_snap.OnDragEndEvent += SnapOnOnDragEndEvent;

			CreateBadges();
			
			base.Awake();
		}

		protected override void OnGameEvent( GameEvent gameEvent ) {
			switch( gameEvent.Type ) {
				case GameEventType.GuildsUpdated:
					OnGuildUpdated();
					break;

				case GameEventType.GuildMemberInfoChanged:
					Setup();
					break;

				// After a master change, Setup rebuilds the widgets and the management widget is
				// also closed.
				case GameEventType.GuildMasterChanged:
					Setup();
					ChangeManagementWidgetState( false );
					break;
			}

			base.OnGameEvent( gameEvent );
		}

		/// <summary>
		/// Scrolls instantly to the guild page when the hero is in a guild, otherwise to the list
		/// page, then stores the current guild ID as the last one seen.
		/// </summary>
		protected override void OnEnable() {
			_wasInGuild = IsInGuild();
			Setup();
			ScrollToPage( IsInGuild() ? 1 : 0, false );
			GameplaySettings.LastGuildID.Set( GameMaster.Hero.Stats.GuildID );
			
			ToggleRefreshButton(false);
			
			base.OnEnable();
		}

		protected override void OnDisable() {
			// Only runs while the component's enabled flag is still set.
			if( enabled ) {
				ShowGuildManagement( false );
			}

			base.OnDisable();
		}

		private void ChangeManagementWidgetState( bool changeToState ) {
			ShowGuildManagement( changeToState );
		}

		private void CreateBadges() {
			var config = new QLBadge.Config {
				Parent = _joinRequestsBadge,
				Events = BadgeActions.GuildEvents(),
				CounterDelegate = BadgeActions.GuildJoinRequestsCount
			};
			
			QLBadge.CreateBadge( config );
		}

		/// <summary>
		/// Always clears the pending search and re-evaluates the refresh button, even when
		/// membership has not changed.
		/// </summary>
		private void OnGuildUpdated() {
			_searchInProgress = false;

			// Page swiping is allowed only in a guild, so a hero outside a guild stays on the list
			// page.
			_scroll.enabled = IsInGuild();
			if( !_wasInGuild && IsInGuild() ) {
				_wasInGuild = true;
				// The three-frame delay lets the preview page built by Setup become active before
				// snapping to it.
				GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( 3, () => {
					ScrollToPage( 1, false );
					OnFilterToggleSwitched();
				}, this ) );
			}
			
			OnFilterToggleSwitched();
		}

		private void Setup() {
			SetupGuildPreview();
			SetWidgets();
			OnGuildUpdated();
		}

		private void SetWidgets() {
			var isInGuild = IsInGuild();
			_buttonCreateGuild.SetActive( !isInGuild );
			_buttonGuildProfile.SetActive( isInGuild );
			_pageGuildProfile.SetActive( isInGuild );
			_switchManageGuild.gameObject.SetActive( isInGuild );
			_buttonRefreshGuildList.SetActive( !isInGuild );
		}

		/// <summary>
		/// The preview object is shown at once, while its contents are filled only when the guild
		/// request returns.
		/// </summary>
		private void SetupGuildPreview() {
			var isInGuild = IsInGuild();
			if( !isInGuild ) {
				if( _guildPreview != null ) {
					_guildPreview.gameObject.SetActive( false );
				}
				return;
			}

			if( _guildPreview == null ) {
				var guildPreviewObject = Instantiate( _guildPreviewPrefab, _guildPreviewContent, false );
				_guildPreview = guildPreviewObject.GetComponent<QLGuildPreviewBehaviour>();
				// Links the nested scroll to the outer scroll and snap; without a ScrollRectEx
				// child this linking is skipped.
				var guildPreviewScroll = guildPreviewObject.GetComponentInChildren<ScrollRectEx>();
				if( guildPreviewScroll != null ) {
					guildPreviewScroll.SetParentScroll( _scroll as ScrollRectEx );
					guildPreviewScroll.SetParentSnap( _snap );
				}
			}

			var guildId = GameMaster.Hero.Data.GuildID;
			// The callback reads the guild from the Guilds store after the response, so the
			// preview shows the data fetched by this request.
			GameMaster.Network.SendRequest( new GuildGetGuildRequest( guildId ), request => {
				var guilds = Di.Resolve<Guilds>();
				var guild = guilds.GetGuild( guildId, true );
				_guildPreview.Setup( guild );
			} );
			_guildPreview.gameObject.SetActive( true );
		}

		private bool IsInGuild() {
			return GameMaster.Hero.Data.GuildID > 0;
		}

		public void CreateGuild() {
			if( !Guild.CreateRequirementsMet() )
				return;

			PopupManager.Instance.ShowPopup( PopupType.GuildCreate, null );
		}
		
		/// <summary>
		/// Flips the widget based on its own visibility, not on the switch value.
		/// </summary>
		public void ToggleGuildManagement() {
			if( !_manageGuild.IsVisible() ) {
				ShowGuildManagement( true );
			}
			else {
				ShowGuildManagement( false );
			}
		}

		public void ShowGuildManagement( bool show ) {
			if( show ) {
				_manageGuild.Show();
				_switchManageGuild.Value = true;
			}
			else {
				_manageGuild.Hide();
				_switchManageGuild.Value = false;
			}
		}

		/// <summary>
		/// With the filter on, the player gets an alert instead of a refresh, and a click during a
		/// pending search does nothing.
		/// </summary>
		public void OnRefreshButtonClicked() {
			if( GameplaySettings.GuildSearchFilter.Get().UseFilter ) {
				AlertManager.Instance.ShowAlert( "I_ALERT_DISABLE_FILTER_TO_REFRESH" );
				return;
			}

			if( _searchInProgress ) {
				return;
			}
			
			ToggleRefreshButton(false);
			_guildSearchBehaviour.PerformSearch( true );
		}

		/// <summary>
		/// Marks the search pending so refresh stays blocked until GuildsUpdated clears the flag.
		/// </summary>
		public void OnSearchButtonClicked() {
			_searchInProgress = true;
			ToggleRefreshButton(false);
		}

		/// <summary>
		/// The refresh button is enabled exactly when no search filter is in use.
		/// </summary>
		public void OnFilterToggleSwitched() {
			ToggleRefreshButton(!GameplaySettings.GuildSearchFilter.Get().UseFilter);
		}

		/// <summary>
		/// Works by showing or hiding a dimmer overlay: true hides the dimmer, false shows it.
		/// </summary>
		public void ToggleRefreshButton( bool shouldBeEnabled ) {
			_buttonRefreshGuildListDimmer.SetActive( !shouldBeEnabled );
		}

		private void OnIndexChanged() {
			_currentPageIndex = _snap.GetCurrentIndex();
			UpdateMenu();
		}

		private void SnapOnOnDragEndEvent( Transform transform ) {
			OnIndexChanged();
		}

		/// <summary>
		/// Highlights the hover at the current page. Blink objects are only touched for indices
		/// they cover, so the two lists may differ in length.
		/// </summary>
		private void UpdateMenu() {
			for( var i = 0; i < _menuHovers.Count; ++i ) {
				_menuHovers[i].enabled = i == _currentPageIndex;
				
				if ( i < _blinkAndBumpObjects.Count )
					_blinkAndBumpObjects[i].BlinkAndBumpAction( i == _currentPageIndex );
			}
		}

		/// <summary>
		/// Rejects indices outside the scroll content's children. The highlight updates later
		/// through the drag-end handler, not here.
		/// </summary>
		public void OnMenuItemClicked( int index ) {
			if( index < 0 || index >= _scroll.content.childCount )
				return;

			_currentPageIndex = index;
			_snap.Snap( _currentPageIndex );
		}

		/// <summary>
		/// Unlike OnMenuItemClicked, this updates the stored index and menu highlight right away.
		/// </summary>
		public void ScrollToPage( int index, bool instant ) {
			_snap.Snap( index, instant );
			OnIndexChanged();
		}

		/// <summary>
		/// Goes to the guild screen when the hero belongs to a guild, otherwise to the city screen.
		/// </summary>
		public void OnClickExit() {
			var inGuild = GameMaster.Hero.Stats.GuildID > 0;
			if( inGuild ) {
				GameMaster.Switcher.ShowScreen( SceneSwitcher.GameplayScreen.Guild );
			}
			else {
				GameMaster.Switcher.ShowScreen( SceneSwitcher.GameplayScreen.City );
			}
		}
	}
}
