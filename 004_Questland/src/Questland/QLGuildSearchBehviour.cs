/*
 * Drives the guild search screen: the filter panel, the saved filter settings and a recycling grid
 * of result slots. Filter choices are written to GameplaySettings.GuildSearchFilter as they
 * change, while the active state of the toggle objects also serves as the filter values that
 * PerformSearch reads. Each search clears the grid, sends the query through the injected Guilds
 * service and, in the callback, refills the grid from the service's found list.
 */
namespace Questland
{
	using System;
	using Tornelia.Stone.Extensions;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class QLGuildSearchBehviour : ExtendedMonoBehaviour
	{
		[Space(10f)]
		[Header("Guild Search")]
		[SerializeField] TMP_InputField _searchString = null;
		[SerializeField] QLButtonLoader _searchButton = null;
		[SerializeField] GameObject _filterEnabled = null;
		[SerializeField] GameObject _filters = null;
		[SerializeField] GameObject _noResultsObj = null;

		[Header("Filters")]
		[SerializeField] GameObject _showPublicGuilds = null;
		[SerializeField] GameObject _showPrivatecGuilds = null;
		[SerializeField] QLFlagComponent _filterCountries = null;
		[SerializeField] QLSliderRangeBehaviour _rangeGuildLevel = null;
		[SerializeField] QLSliderRangeBehaviour _rangeHeroLevel = null;
		[SerializeField] QLSliderRangeBehaviour _rangeHeroPower = null;
		[SerializeField] QLSliderRangeBehaviour _rangeVipLevel = null;
		[SerializeField] GameObject _showFullGuilds = null;

		[SerializeField] int _maxGuildLevelFilter = 50;
		[SerializeField] int _maxHeroPowerFiler = 600;

		[Header("List")]
		[SerializeField] QLGuildSlotBehaviour _slotTemplate = null;
		[SerializeField] QLLoopGrid _grid = null;
		[SerializeField] ScrollRectEx _slots = null;

		Guilds _guilds;

		protected override void Awake()
		{
			Di.TryResolve(ref _guilds);

			ListenToEvents(GameEventType.GuildJoinSend, GameEventType.GuildUpdated);

			base.Awake();

			// The grid calls these to create slot objects and to bind a Guild to a slot.
			_grid.OnGridItemCreateExpandedDelegate = CreateGuildSlot;
			_grid.OnUpdateGridItemDelegate = UpdateGuildSlot;

			// The forced filter is written before SetDefaultFilters reads the settings, so a
			// guildless hero starts with filtering on and full guilds excluded.
			SetGuildsFilter();
			SetDefaultFilters();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GuildJoinSend:
				case GameEventType.GuildUpdated:
					Search();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			SetGuildsFilter();
			Search();
		}

		void SetGuildsFilter()
		{
			if (GameMaster.Hero.IsInGuild())
				return;

			GameplaySettings.GuildSearchFilter.Modify((current) =>
			{
				current.UseFilter = true;
				current.InculudeFull = false;

				return current;
			});

			_filterEnabled.ChangeActive(true);
		}

		/// <summary>
		/// Copies the saved filter into the toggles, country flag and four sliders; each slider
		/// writes its new value straight back into the saved filter.
		/// </summary>
		void SetDefaultFilters()
		{
			var filter = GameplaySettings.GuildSearchFilter.Get();

			bool hasFilterCountries = !string.IsNullOrEmpty(filter.FilterCountries);

			_showPublicGuilds.ChangeActive(filter.IncludePublic);
			_showPrivatecGuilds.ChangeActive(filter.IncludePrivate);

			_filterCountries.Load(filter.FilterCountries);
			_filterCountries.gameObject.ChangeActive(hasFilterCountries);

			_showFullGuilds.ChangeActive(filter.InculudeFull);

			_filterEnabled.ChangeActive(filter.UseFilter);

			_rangeGuildLevel.Setup(new QLSliderRangeBehaviour.Config
			{
				MinValue = 0,
				MaxValue = _maxGuildLevelFilter,
				DefaultValue = filter.MinGuildLevel,
				OnValueChanged = (value) =>
				{
					GameplaySettings.GuildSearchFilter.Modify((current) =>
					{
						current.MinGuildLevel = value;
						return current;
					});
				},
			});

			_rangeHeroLevel.Setup(new QLSliderRangeBehaviour.Config
			{
				MinValue = 0,
				MaxValue = GameMaster.World.Config.MaxHeroLevel,
				DefaultValue = filter.ReqMinHeroLevel,
				OnValueChanged = (value) =>
				{
					GameplaySettings.GuildSearchFilter.Modify((current) =>
					{
						current.ReqMinHeroLevel = value;
						return current;
					});
				},
			});

			_rangeHeroPower.Setup(new QLSliderRangeBehaviour.Config
			{
				MinValue = 0,
				MaxValue = _maxHeroPowerFiler,
				DefaultValue = filter.ReqMinHeroPower,
				OnValueChanged = (value) =>
				{
					GameplaySettings.GuildSearchFilter.Modify((current) =>
					{
						current.ReqMinHeroPower = value;
						return current;
					});
				},
				LabelMultiplier = 1000,
				Step = 10,
			});

			Perks vipPerks = GameMaster.Hero.Activity.VipStatus();
			// Without VIP perks the VIP slider range collapses to 0..0.
			int possibleLevels = vipPerks != null ? vipPerks.PossibleLevels : 0;
			_rangeVipLevel.Setup(new QLSliderRangeBehaviour.Config
			{
				MinValue = 0,
				MaxValue = possibleLevels,
				DefaultValue = filter.ReqMinVipLevel,
				OnValueChanged = (value) =>
				{
					GameplaySettings.GuildSearchFilter.Modify((current) =>
					{
						current.ReqMinVipLevel = value;
						return current;
					});
				},
			});
		}

		MonoBehaviour CreateGuildSlot(Transform parent)
		{
			var item = Instantiate(_slotTemplate, parent, false);

			if (item != null)
				ResourceLoader.SetLayer(item.transform, this.gameObject.layer);

			return item;
		}

		/// <summary>
		/// Items that are not a Guild, or slots that are not QLGuildSlotBehaviour, are logged and
		/// skipped.
		/// </summary>
		static void UpdateGuildSlot(object item, MonoBehaviour behaviour, int index)
		{
			var guild = item as Guild;
			var script = behaviour as QLGuildSlotBehaviour;

			if (guild == null || script == null)
			{
				Log.Message(MessageType.Warning, "cannot update guild slot");
				return;
			}

			script.Setup(guild);
		}

		public void Search()
		{
			PerformSearch();
		}

		/// <summary>
		/// With the filter off the query covers both guild types, no country, all minimums 0 and
		/// full guilds included. Example: with the filter on and only the private toggle active, it
		/// sends GuildType.Private, the four slider values, and full guilds only if that toggle is
		/// active.
		/// </summary>
		public void PerformSearch(bool refresh = false)
		{
			const bool refreshVar = true;
			var filter = GameplaySettings.GuildSearchFilter.Get();
			var useFilter = filter.UseFilter;
			_grid.RemoveAllGridItems();
			_grid.Reposition(refreshVar);

			// The button stays disabled until the search callback runs.
			_searchButton.IsEnabled = false;

			var type = GuildType.Public | GuildType.Private;
			if (useFilter)
			{
				// Both type bits start cleared; the toggle methods keep at least one toggle
				// active.
				type = (GuildType)0;

				if (_showPrivatecGuilds.activeSelf)
					type |= GuildType.Private;

				if (_showPublicGuilds.activeSelf)
					type |= GuildType.Public;
			}

			// The refresh argument is true only when the filter is off and the caller passed true;
			// Search passes false.
			_guilds.Search(
				_searchString.text,
				type,
				useFilter && filter.FilterCountries != null ? filter.FilterCountries : string.Empty,
				useFilter ? _rangeGuildLevel.Value : 0,
				useFilter ? _rangeHeroLevel.Value : 0,
				useFilter ? _rangeHeroPower.Value : 0,
				useFilter ? _rangeVipLevel.Value : 0,
				!useFilter || _showFullGuilds.activeSelf,
				!useFilter && refresh == refreshVar,
				() =>
				{
					RefreshContent();
					_searchButton.IsEnabled = true;
				});
		}

		void RefreshContent()
		{
			// The callback can arrive after the screen or grid was destroyed.
			if (this == null || this.Destroyed() || _grid == null || _grid.Destroyed())
				return;

			_grid.RemoveAllGridItems();
			_slots.verticalNormalizedPosition = 0f;

			var foundGuilds = _guilds.GetFoundGuilds();
			for (int i = 0; i < foundGuilds.Count; i++)
				_grid.AddGridItem(foundGuilds[i]);

			_grid.Reposition(true);

			_noResultsObj.SetActive(foundGuilds.Count == 0);

			_grid.ResetPositioner();

		}

		public void ShowOptions()
		{
			_filters.Activate();
		}

		public void HideOptions()
		{
			_filters.Deactivate();

			Search();
		}

		public void ToggleFilter()
		{
			bool isEnabled = _filterEnabled.activeSelf;

			_filterEnabled.ChangeActive(!isEnabled);

			GameplaySettings.GuildSearchFilter.Modify((current) =>
			{
				current.UseFilter = !isEnabled;
				return current;
			});

			Search();
		}

		/// <summary>
		/// Stores and shows the country without searching; a search runs when HideOptions or
		/// SaveFilter is called.
		/// </summary>
		public void SelectFilterCountry(string countryCode)
		{
			GameplaySettings.GuildSearchFilter.Modify((current) =>
			{
				current.FilterCountries = countryCode;
				return current;
			});

			_filterCountries.Load(countryCode);
			_filterCountries.gameObject.SetActive(!string.IsNullOrEmpty(countryCode));
		}

		/// <summary>
		/// Reloads the controls from whatever Get returns after the delete, without running a
		/// search.
		/// </summary>
		public void ClearFilter()
		{
			GameplaySettings.GuildSearchFilter.Delete();
			SetDefaultFilters();
		}

		public void SaveFilter()
		{
			HideOptions();
		}

		public void TogglePublicGuilds()
		{
			_showPublicGuilds.ChangeActive(!_showPublicGuilds.activeSelf);
			GameplaySettings.GuildSearchFilter.Modify((filter) =>
			{
				filter.IncludePublic = _showPublicGuilds.activeSelf;
				return filter;
			});

			// If both types end up off, the other toggle is flipped back on; the mirror method
			// does the same, so a toggle never leaves both off and the recursion stops after one
			// step.
			if (!_showPrivatecGuilds.activeSelf && !_showPublicGuilds.activeSelf)
				TogglePrivateGuilds();
		}

		public void TogglePrivateGuilds()
		{
			_showPrivatecGuilds.ChangeActive(!_showPrivatecGuilds.activeSelf);
			GameplaySettings.GuildSearchFilter.Modify((filter) =>
			{
				filter.IncludePrivate = _showPrivatecGuilds.activeSelf;
				return filter;
			});

			if (!_showPrivatecGuilds.activeSelf && !_showPublicGuilds.activeSelf)
				TogglePublicGuilds();
		}

		public void ToggleFullGuilds()
		{
			_showFullGuilds.ChangeActive(!_showFullGuilds.activeSelf);
			GameplaySettings.GuildSearchFilter.Modify((filter) =>
			{
				filter.InculudeFull = _showFullGuilds.activeSelf;
				return filter;
			});
		}

		public void ResetCountry()
		{
			SelectFilterCountry(string.Empty);
		}

		/// <summary>
		/// The picker opens on the saved country and reports its choice through
		/// SelectFilterCountry.
		/// </summary>
		public void OnChangeFlag()
		{
			var filter = GameplaySettings.GuildSearchFilter.Get();
			var config = new QLGuildFlagPopup.Config
			{
				OnSelected = SelectFilterCountry,
				SelectCountryOnStart = filter.FilterCountries,
			};

			PopupManager.Instance.ShowPopup(PopupType.GuildFlagSelect, config);
		}
	}
}
