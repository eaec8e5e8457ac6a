/*
 * Drives one popup that both creates a guild and edits the player's current guild. Awake reads the
 * current guild, if there is one, to seed the sliders, text fields, privacy toggle, flag and
 * banner. It attaches the text-change listeners only after that, so the seeded values don't count
 * as edits. Later edits, toggles, closing the requirements panel, and flag or banner changes
 * enable the change button through GuildChanged. Create and UpdateGuild send the same set of
 * fields to the guilds service, with hero power scaled from slider units to raw power. When the
 * callback arrives, each either closes the popup or shows the returned error.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;


namespace Questland
{
    public class QLGuildCreatePopupBehaviour : GenericPopupBehaviour
    {
        [Header("Guild Create"), Space(10)]
        [SerializeField]
        private TMP_InputField _name;
        [SerializeField]
        private TMP_InputField _shortcut;
        [SerializeField]
        private TMP_InputField _description;
        [SerializeField]
        private TextMeshProUGUI _country;
        [SerializeField]
        private TextMeshProUGUI _requirementsText;
        [SerializeField]
        private QLButtonLoader _createButton;
        [SerializeField]
        private TextMeshProUGUI _nameCharsLeft;
        [SerializeField]
        private TextMeshProUGUI _shortcutCharsLeft;
        [SerializeField]
        private TextMeshProUGUI _descriptionCharsLeft;
        [SerializeField]
        private GameObject _checkPrivateGuilds;
        [SerializeField]
        private GameObject _checkPublicGuilds;
        [SerializeField]
        private QLButtonLoader _changeButton;
        [SerializeField]
        private GameObject _closeButton;
        [SerializeField]
        private QLFlagComponent _flagComponent;
        [SerializeField]
        private Transform _bannerParent;
        [SerializeField]
        private GameObject _shortcutParent;

        [Header("Requirements"), Space(10)]
        [SerializeField]
        private GameObject _requirementsPanel;
        [SerializeField]
        private QLSliderRangeBehaviour _rangeHeroLevel;
        [SerializeField]
        private QLSliderRangeBehaviour _rangeHeroPower;
        [SerializeField]
        private QLSliderRangeBehaviour _rangeVipLevel;

        /// <summary>
        /// Text tag for the create button's title, resolved through Lexicon in Awake.
        /// </summary>
        [SerializeField]
        private string _createTag = "T_CREATE";
        /// <summary>
        /// Upper end of the hero power slider in slider units. Since MIN_HERO_POWER_MULT is 1000,
        /// the default of 600 allows a requirement of up to 600,000 power.
        /// </summary>
        [SerializeField]
        private int _maxHeroPowerFiler = 600;

        /// <summary>
        /// Banner template IDs that the banner displays and that are sent with create or edit. They
        /// are seeded from the current guild or picked at random in GenerateBannerIDs.
        /// </summary>
        private List<int> _bannerTemplateIds = new List<int>();
        private GuildBannerBehaviour _bannerBehaviour;
        private GuildType _type = GuildType.Public;
        private string _countryCode;
        private Guilds _guilds;

        /// <summary>
        /// The hero power slider works in thousands. A slider value of 25 is sent as 25000, and a
        /// stored requirement of 25500 seeds the slider with 25 through integer division.
        /// </summary>
        private const int MIN_HERO_POWER_MULT = 1000;
        private const int MIN_HERO_POWER_STEP = 10;
        private const string CHARS_LEFT_FORMAT = "{0}/{1}";

        protected override void Awake()
        {
            // The guilds service is needed by every guild lookup below, including those in
            // FillUpFields and GenerateBannerIDs.
            Di.TryResolve(ref _guilds);
            base.Awake();
            _countryCode = Locale.CountryCode();
            _country.text = _countryCode;
            _flagComponent.Load(_countryCode);
            _requirementsText.text = string.Empty;
            _createButton.UpdateContent(title: Lexicon.GetByTextTag(_createTag),
                price: GameMaster.World.Config.GuildCreateGoldCost(),
                iconType: QLTextIconType.Gold);
            // A hero without a guild (ID zero or less) sees only the create button. A guild member
            // sees the change and close buttons instead.
            _createButton.gameObject.SetActive(GameMaster.Hero.Data.GuildID <= 0);
            _changeButton.gameObject.SetActive(GameMaster.Hero.Data.GuildID > 0);
            _closeButton.SetActive(GameMaster.Hero.Data.GuildID > 0);

            // Change starts disabled and is enabled by GuildChanged once something is edited.
            _changeButton.IsEnabled = false;

            Guild myGuild = GameMaster.Hero.Stats.GuildID > 0 
                ? _guilds.GetGuild(GameMaster.Hero.Stats.GuildID) 
                : null;

            _bannerTemplateIds = myGuild != null 
                ? new List<int>(myGuild.BannerTemplateIDs) 
                : new List<int>();

            _rangeHeroLevel.Setup(new QLSliderRangeBehaviour.Config
            {
                MinValue = 0,
                MaxValue = GameMaster.World.Config.MaxHeroLevel,
                DefaultValue = myGuild != null ? myGuild.ReqMinHeroLevel : 0
            });

            _rangeHeroPower.Setup(new QLSliderRangeBehaviour.Config
            {
                MinValue = 0,
                MaxValue = _maxHeroPowerFiler,
                DefaultValue = myGuild != null ? myGuild.ReqMinHeroPower / MIN_HERO_POWER_MULT : 0,
                LabelMultiplier = MIN_HERO_POWER_MULT,
                Step = MIN_HERO_POWER_STEP
            });

            // Without VIP perks the VIP slider range collapses to 0..0.
            Perks vipPerks = GameMaster.Hero.Activity.VipStatus();
            int maxVip = vipPerks  != null ? vipPerks.PossibleLevels : 0;
            _rangeVipLevel.Setup(new QLSliderRangeBehaviour.Config
            {
                MinValue = 0,
                MaxValue = maxVip,
                DefaultValue = myGuild != null ? myGuild.ReqMinVipLevel : 0
            });

            // RefreshCheckboxes first shows the default public type. FillUpFields calls it again
            // after reading the guild's privacy setting.
            RefreshCheckboxes();
            FillUpFields();
            SetBanner();

            SetupShortcutContent();
                        
            // The listeners are attached only after FillUpFields, so filling the fields from the
            // guild does not enable the change button.
            _name.onValueChanged.AddListener(OnInputValueChangedName);
            _shortcut.onValueChanged.AddListener(OnInputValueChangedShortcut);
            _description.onValueChanged.AddListener(OnInputValueChangedDesc);
        }

        private void SetupShortcutContent()
        {
            // The shortcut block is optional in the prefab; without it there is nothing to toggle.
            if (_shortcutParent == null)
            {
                return;
            }
            _shortcutParent.ChangeActive(GameMaster.Flags.ShowGuildShortcuts);
        }

        private void OnInputValueChangedName(string text)
        {
            // Typed text is stored with parsing tags stripped. Any change to a text field enables
            // the change button.
            _name.text = StringFormatter.RemoveParsingTags(text);
            GuildChanged();
        }

        private void OnInputValueChangedShortcut(string text)
        {
            _shortcut.text = StringFormatter.RemoveParsingTags(text);
            GuildChanged();
        }

        private void OnInputValueChangedDesc(string text)
        {
            _description.text = StringFormatter.RemoveParsingTags(text);
            GuildChanged();
        }

        private void GuildChanged()
        {
            _changeButton.IsEnabled = true;
        }

        private void SetBanner()
        {
            // Banner IDs are generated before the banner is created or updated, so a hero without
            // a guild gets random parts to display.
            GenerateBannerIDs();

            // The banner object is created once under _bannerParent and reused on later calls,
            // such as after the banner editor closes.
            if (_bannerBehaviour == null)
            {
                _bannerBehaviour = ResourceLoader.CreateBanner(_bannerParent);
            }
            if (_bannerBehaviour != null)
            {
                _bannerBehaviour.Set(_bannerTemplateIds);
            }
        }

        private void GenerateBannerIDs()
        {
            Guild myGuild = _guilds.GetMyGuild();
            // Zero entries are dropped first, so a list holding only zeros counts as empty and
            // gets regenerated.
            _bannerTemplateIds.RemoveAll(x => x == 0);
            // An existing guild or an already chosen banner is kept as is. Random parts are picked
            // only for a hero with no guild and no banner yet.
            if (myGuild != null || _bannerTemplateIds.Count > 0)
            {
                return;
            }

            // One random template is picked per banner part, skipping Unknown and any part with no
            // available items. Random.Range's upper bound is exclusive, so with 4 items the index
            // runs from 0 to 3.
            foreach (GearItem.BannerPart bannerPart in Enum.GetValues(typeof(GearItem.BannerPart)))
            {
                if (bannerPart == GearItem.BannerPart.Unknown)
                {
                    continue;
                }
                List<uint> items = GameMaster.World.ItemTemplates.GetGuildBannerAvailableItems(bannerPart);

                if (items.Count == 0)
                {
                    continue;
                }

                _bannerTemplateIds.Add((int)items[UnityEngine.Random.Range(0, items.Count)]);
            }
        }

        /// <summary>
        /// The counters are refreshed every frame as remaining/limit. A 20-character limit with 5
        /// characters typed shows 15/20.
        /// </summary>
        void Update()
        {
            _nameCharsLeft.text = string.Format(CHARS_LEFT_FORMAT, _name.characterLimit - _name.text.Length, _name.characterLimit);
            _shortcutCharsLeft.text = string.Format(CHARS_LEFT_FORMAT, _shortcut.characterLimit - _shortcut.text.Length, _shortcut.characterLimit);
            _descriptionCharsLeft.text = string.Format(CHARS_LEFT_FORMAT, _description.characterLimit - _description.text.Length, _description.characterLimit);
        }

        private void FillUpFields()
        {
            Guild myGuild = _guilds.GetMyGuild();

            // When creating a guild, the defaults set in Awake are kept; only an existing guild is
            // copied into the fields.
            if (myGuild == null)
            {
                return;
            }

            _name.text = myGuild.Name;
            _shortcut.text = myGuild.Shortcut;
            _description.text = myGuild.Description;
            _country.text = myGuild.Country;
            // The requirements text is built from the slider values, which Awake has already
            // seeded from the same guild.
            PrintRequirements();

            _type = myGuild.IsPrivate ? GuildType.Private : GuildType.Public;

            _flagComponent.Load(myGuild.Country);
            RefreshCheckboxes();
        }

        public void OpenRequirements()
        {
            _requirementsPanel.Activate();
        }

        /// <summary>
        /// Closing the requirements panel rewrites the summary from the sliders and counts as an
        /// edit, even if nothing changed.
        /// </summary>
        public void CloseRequirements()
        {
            _requirementsPanel.Deactivate();
            PrintRequirements();
            GuildChanged();
        }

        public void ToggleGuildType()
        {
            // Flips between private and public, then redraws the check marks.
            _type = _type == GuildType.Private ? GuildType.Public : GuildType.Private;
            RefreshCheckboxes();
            GuildChanged();
        }

        private void RefreshCheckboxes()
        {
            // Exactly one of the two check marks is visible for the current type.
            _checkPrivateGuilds.ChangeActive(_type == GuildType.Private);
            _checkPublicGuilds.ChangeActive(_type == GuildType.Public);
        }

        /// <summary>
        /// Saves the edit and closes the popup on success.
        /// </summary>
        public void OnClickChange()
        {
            UpdateGuild(true);
        }

        public void OnClickClose()
        {
            CloseSelf();
        }

        /// <summary>
        /// Sends the current fields as an edit of the player's guild. onUpdate runs first on every
        /// response, success or not. On success, the popup closes and GuildUpdated is raised only
        /// when closeAfterDone is set; on failure, the server's error text is shown untranslated.
        /// If the player has no guild, the popup just closes.
        /// </summary>
        public void UpdateGuild(bool closeAfterDone = true, Action onUpdate = null)
        {
            Guild myGuild = _guilds.GetMyGuild();
            if (myGuild == null)
            {
                Log.Message(MessageType.Warning, "Can't get my guild");
                CloseSelf();
                return;
            }

            _guilds.Edit(myGuild.ID, _name.text, _shortcut.text, _description.text, _type,
                _country.text, _rangeHeroLevel.Value, _rangeHeroPower.Value * MIN_HERO_POWER_MULT,
                _rangeVipLevel.Value, _bannerTemplateIds, (success, error) =>
            {
                if (onUpdate != null)
                {
                    onUpdate();
                }
                if (success && closeAfterDone)
                {
                    CloseSelf();
                    GameMaster.Events.Rise(GameEventType.GuildUpdated);
                }
                else if (!success)
                {
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }
            });
        }

        /// <summary>
        /// Creates a new guild once the local checks pass. The create button stays disabled until
        /// the response arrives. On success the popup closes, board settings are reset and
        /// GuildMemberInfoChanged is raised.
        /// </summary>
        public void Create()
        {
            if (!RequirementsMet())
            {
                return;
            }
            _createButton.IsEnabled = false;
            _guilds.Create(_name.text, _shortcut.text, _description.text, _type,
                _country.text, _rangeHeroLevel.Value, _rangeHeroPower.Value * MIN_HERO_POWER_MULT,
                _rangeVipLevel.Value, _bannerTemplateIds, (success, error) =>
            {
                _createButton.IsEnabled = true;
                if (success)
                {
                    CloseSelf();
                    Guild.ResetBoardSettings();
                    GameMaster.Events.Rise(GameEventType.GuildMemberInfoChanged);
                }
                else
                {
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }
            });
        }

        public void OnClickEditBanner()
        {
            // The banner editor receives the same list instance that this popup sends on save.
            // When the editor closes, a guild member's banner is saved at once without closing
            // this popup, redrawn after the response, and the banner cache is cleared. Without a
            // guild, the banner is only redrawn and is sent later with Create.
            PopupManager.Instance.ShowPopup(PopupType.BannerEditor, _bannerTemplateIds, onClosed: () =>
            {
                GuildChanged();
                if (GameMaster.Hero.Stats.GuildID > 0)
                {
                    UpdateGuild(false, SetBanner);
                    GuildBannerGetter.Instance.CleanCache();
                }
                else
                {
                    SetBanner();
                }
            });
        }

        /// <summary>
        /// Guild.CreateRequirementsMet is checked first and, if it fails, stops creation without a
        /// message from here. The name must then have at least 3 characters, so a 2-character name
        /// shows an alert.
        /// </summary>
        private bool RequirementsMet()
        {
            if (!Guild.CreateRequirementsMet())
            {
                return false;
            }

            if (_name.text.Length < 3)
            {
                AlertManager.Instance.ShowAlert("I_GUILD_NAME_TOO_SHORT");
                return false;
            }

            return true;
        }

        private void PrintRequirements()
        {
            // The hero power slider value is passed in its thousands units, not multiplied by
            // MIN_HERO_POWER_MULT as Create and UpdateGuild do.
            _requirementsText.text = Guild.GetRequirementsList(_rangeHeroLevel.Value, _rangeHeroPower.Value, _rangeVipLevel.Value);
        }
        public void OnChangeFlag()
        {
            // The flag picker opens on the country currently shown and reports the choice back
            // through OnFlagSelected.
            QLGuildFlagPopup.Config config = new QLGuildFlagPopup.Config
            {
                OnSelected = OnFlagSelected,
                SelectCountryOnStart = _country.text
            };
            // GuildChanged runs both right away and when the picker closes, so just opening the
            // picker enables the change button.
            PopupManager.Instance.ShowPopup(PopupType.GuildFlagSelect, config, GuildChanged);
            GuildChanged();
        }

        private void OnFlagSelected(string countryCode)
        {
            // The picker can report after this popup has been destroyed. Unity's overloaded null
            // check and Destroyed() stop the update in that case.
            if (this == null || this.Destroyed())
            {
                return;
            }
            _country.text = countryCode;
            _flagComponent.Load(countryCode);
        }
    }
}
