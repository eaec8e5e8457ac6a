/*
 * Runs the hero look editor, which serves two modes chosen in OnEnable from the hero id:
 * first-time hero creation, and the paid barber shop for an existing hero. Tabs pick a body part
 * group, and a loop grid of part slots or a grid of palette colour slots fills the scroll view.
 * Picks are written straight into GameMaster.Hero data and re-applied to the main hero body. In
 * creation mode, confirming opens an animated name panel, checks the name on the server and sends
 * a create request. In shop mode, disabling the panel compares the look with the baseline saved on
 * enable and sends a purchase or sex-change request when it differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
  /// <summary>
  /// Its look state lives in GameMaster.Hero rather than in fields; the fields keep the baseline
  /// for change detection, the other gender's look for switching back, and UI bookkeeping.
  /// </summary>
  public class QLBarberShopPanelBehaviour : GenericPanel
  {
    /// <summary>
    /// Both this limit and the next feed CheckLookSwitchCounter, which picks one of them by device
    /// memory efficiency.
    /// </summary>
    const int HIGH_MEMORY_DEVICES_POSSIBLE_LOOK_SWITCH_WITHOUT_UNLOAD = 5;
    const int LOW_MEMORY_DEVICES_POSSIBLE_LOOK_SWITCH_WITHOUT_UNLOAD = 5;

    /// <summary>
    /// Names of the colour palettes in the PygmyMonkey ColorPaletteData singleton; they are looked
    /// up by name for skin and hair colours.
    /// </summary>
    const string TAG_HAIR_COLOR_LIST_NAME = "Hero_Hair";
    const string TAG_BODY_COLOR_LIST_NAME = "Hero_Skin";
    
    [SerializeField] TextMeshProUGUI _labelWhoAreYou;
    [SerializeField] TextMeshProUGUI _labelTypeName;
    [SerializeField] TextMeshProUGUI _labelNameRules;
    [SerializeField] TextMeshProUGUI _labelAllRules;
    [SerializeField] TextMeshProUGUI _tabTitleLabel;

    [SerializeField] QLButtonLoader _createHeroButton;
    [SerializeField] QLButtonLoader _confirmButton;
    [SerializeField] QLButtonLoader _generateNameButton;
    [SerializeField] GameObject     _barberArmorTemplate;
    [SerializeField] QLButtonLoader _randomLookButton;

    [SerializeField] GameObject _bodyPartSlotPrefab;
    [SerializeField] GameObject _bodyColorSlotPrefab;
    [SerializeField] GameObject _confirmButtonAlphaCover;

    [SerializeField] RectTransform _namePanel;
    [SerializeField] TMP_InputField _nameInput;
    [SerializeField] TextMeshProUGUI _nameHint;
    [SerializeField] TextMeshProUGUI _name;
    [SerializeField] Color _nameColor;
    [SerializeField] Color _nameHintColor;
    [SerializeField] CanvasGroup _nameBackground;
    [SerializeField] float _namePanelMoveSpeed;
    [SerializeField] Vector2 _namePanelPositionWithHideKeyboard;
    [SerializeField] Vector2 _namePanelPositionWithOpenedKeyboard;

    [SerializeField] List<QLBarberShopTab> _tabs;

    [SerializeField] RectTransform              _grid;
    [SerializeField] QLHorizontalLoopGrid _loopGrid;
    [SerializeField] ScrollRect                 _scroll;

    [SerializeField] SwitchBehaviour _isMaleBarberEnabledSwitch;
    [SerializeField] CanvasGroup     _canvasGroupWithSwitch;

    [SerializeField] RectTransform   _heroTexture;
    [SerializeField] GameObject      _randomizeButton;

    /// <summary>
    /// X is applied as a uniform local scale and Y as the local Y position of the hero texture, per
    /// gender, in SetupHeroTextureSize.
    /// </summary>
    static readonly Vector2             ManPositionAndScale    = new Vector2( 1f, -185f );
    static readonly Vector2             FemalePositionAndScale = new Vector2( 1.2f, -235f );
    /// <summary>
    /// Baseline part ids, filled by LoadHeroParts on enable and refilled by SendRequest;
    /// IsLookChanged tests the selected part ids against it.
    /// </summary>
    readonly        List<int>           _currentPartsIds       = new List<int>();
    /// <summary>
    /// Colour slots keyed by palette index, created lazily by GetColorSlot and reused by both the
    /// hair and the skin palettes.
    /// </summary>
    readonly        Dictionary<int, QLBodyColorSlot> _spawnedColorSlots     = new Dictionary<int, QLBodyColorSlot>();
    /// <summary>
    /// Look of the gender not currently shown; null until the first gender switch, so the first
    /// switch passes null to ChangeGender and later switches restore the earlier picks.
    /// </summary>
    Dictionary<HeroBody.Element, int> _elementsOfOtherGender = null;
    int _otherGenderBodyColor = 0;
    int _otherGenderHairColor = 0;
    string _originalNick;

    /// <summary>
    /// Colour indices saved by LoadHeroColors as the baseline for IsLookChanged.
    /// </summary>
    int  _currentHairColorIndex;
    int  _currentBodyColorIndex;
    /// <summary>
    /// Counts look switches since the last ResourceLoader.Clean; reset on enable.
    /// </summary>
    int  _lookSwitchCounter;
    
    /// <summary>
    /// Gender at enable time; a difference at disable makes SendRequest send a ChangeSexRequest.
    /// </summary>
    HeroCharacteristics.Gender _initGender;

    BodyPartGroup _currentGroup;
    QLBarberShopTab _currentTab;

    /// <summary>
    /// Read by CheckName after a successful name check; this file assigns them only in these
    /// initializers.
    /// </summary>
    public static bool NameInUse  = true;
    public static string NameError = " ";
    
    /// <summary>
    /// Every read calls GetAllBodyElementsByElements again, so each use reflects the hero data at
    /// that moment.
    /// </summary>
    Dictionary<HeroBody.Element, int> SelectedParts => GameMaster.Hero.Body.GetAllBodyElementsByElements();

    int SelectedHairColorIndex
    {
      get => GameMaster.Hero.Body.GetHairColorIndex();
      set => GameMaster.Hero.Data.HairColor = value;
    }

    int SelectedBodyColorIndex
    {
      get => GameMaster.Hero.Body.GetBodyColorIndex();
      set => GameMaster.Hero.Data.BodyColor = value;
    }
    
    BarberShopMode _mode;

    [SerializeField]
    Camera _heroCamera;
    bool CarretSet {  get; set; }

    GearItem _onBodyPartSlotSelected;

    /// <summary>
    /// Set during OnEnable so that OpenTab skips SetupSlots, because SetContent fills the slots
    /// later in the same sequence.
    /// </summary>
    bool _dontRefreshSlots;

    Vector2 _targetNamePanelPosition;
    bool    _changeNamePanelPosition;
    /// <summary>
    /// Set while an asynchronous gender change is running, so further switch clicks are ignored
    /// until its callback clears it.
    /// </summary>
    private bool _activeGenderChange;

    protected override void Awake()
    {
      // The loop grid creates slot objects and fills them only through these two delegates.
      ListenToEvents(GameEventType.LocalizationChanged);
      _loopGrid.OnGridItemCreateDelegate            += OnGridItemCreateDelegate;
      _loopGrid.OnUpdateGridItemDelegate            += OnUpdateGridItemDelegate;

      if(_generateNameButton != null)
      {
	_generateNameButton.gameObject.SetActive(false);
      }

      base.Awake();
    }
    
    protected override void UpdateLocalization()
    {
      _labelWhoAreYou.text  = Lexicon.Get(LexiconTags.I_BARBER_SHOP_WHO_ARE_YOU );
      _labelTypeName.text   = Lexicon.Get(LexiconTags.I_BARBER_SHOP_TYPE_YOUR_NAME);
      _labelNameRules.text  = StringFormatter.ConvertTagsFromNguiToUui( Lexicon.Get(LexiconTags.I_BARBER_SHOP_RULES_OF_NAMING));
      _labelAllRules.text   = Lexicon.Get(LexiconTags.I_BARBER_SHOP_NAME_RULES);
    
      _confirmButton.UpdateContent( Lexicon.Get(LexiconTags.B_BARBER_SHOP_CONFIRM));
      _randomLookButton.UpdateContent( Lexicon.Get(LexiconTags.B_BARBER_SHOP_RANDOM_LOOK));
      _createHeroButton.UpdateContent( Lexicon.Get(LexiconTags.B_BARBER_SHOP_CONFIRM));
    }
    
    #region LIFECYCLE

    /// <summary>
    /// Input listener and initial tab toggle are set once, unlike the per-enable setup in OnEnable.
    /// </summary>
    protected void Start()
    {
      _nameInput.onValueChanged.AddListener( InputToUpper );
      
      if (_currentTab != null)
      {
	_currentTab.Toggle( true );
      }
    }
    
    /// <summary>
    /// The order matters: SetMode must run first because creation randomizing, the slot setup and
    /// the back button all read _mode, and the gender is recorded after randomizing so it matches
    /// the look being edited.
    /// </summary>
    protected override void OnEnable()
    {
      _lookSwitchCounter = 0;
      _elementsOfOtherGender = null;
      _otherGenderBodyColor = 0;
      _otherGenderHairColor = 0;
      RenderTextureGenerator.OnParentEnable( _heroCamera );
      SetMode();
      CreateBodyIfNotExistYet();
      RandomizeLookIfInCreationMode();
      SetupCurrentGender();
      // The Hair tab is opened with slot refresh suppressed; SetContent then builds the switch and
      // slots once.
      _dontRefreshSlots = true;
      SetDefaultShopView( BodyPartGroup.Hair );
      SetDefaultLook( true );
      SetContent( true );
      SetTutorialWidget();
      SetupRandomizeButton();
      _dontRefreshSlots = false;

      HasBackButton = _mode == BarberShopMode.Shop;
      
      GameMaster.Events.Rise(GameEventType.RefreshBarberShopBadge);

      _nameInput.onDeselect.AddListener(OnInputFieldFocusLost);
      
      base.OnEnable();
    }

    void SetupCurrentGender()
    {
      _initGender = GameMaster.Hero.Stats.Gender;
    }

    void RandomizeLookIfInCreationMode()
    {
      if (_mode == BarberShopMode.HeroCreation)
      {
	GameMaster.Hero.RandomizeLook();
      }
    }

    void CreateBodyIfNotExistYet()
    {
      if (HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour != null)
      {
	return;
      }

#pragma warning disable 618
      // The call is marked obsolete, hence the suppressed 618 warning; it only runs when no body
      // behaviour exists yet.
      HeroBodiesManager.MainHeroBody.RecreateDefaultBody( GameMaster.Hero.Stats.Gender );
#pragma warning restore 618
    }

    void SetupRandomizeButton()
    {
      _randomizeButton.ChangeActive( _mode == BarberShopMode.Shop );
    }

    void SetupFemaleMaleSwitch()
    {
      _isMaleBarberEnabledSwitch.Value = GameMaster.Hero.Stats.Gender == HeroCharacteristics.Gender.Male;
      SetupHeroTextureSize();
      _canvasGroupWithSwitch.Enable();
    }

    /// <summary>
    /// After the gender change starts, the Facial tab may appear or disappear, so the tab row's
    /// horizontal layout is recalculated right away.
    /// </summary>
    public void OnClickFemaleSwitch()
    {
      if (_activeGenderChange) return;
      _activeGenderChange = true;
      ChangeGender();
      _isMaleBarberEnabledSwitch.Value = GameMaster.Hero.Stats.Gender == HeroCharacteristics.Gender.Male;
      SetContent( false );
      if (_tabs.Count>0)
      {
	 HorizontalLayoutGroup group = _tabs[0].transform.parent.GetComponent<HorizontalLayoutGroup>();
	 if (group!=null)
	 {
	    group.CalculateLayoutInputHorizontal();
	    group.SetLayoutHorizontal();
	 }
      }

    }

    /// <summary>
    /// The current parts and colours are copied before the change, then stored as the other
    /// gender's look in the callback; the next switch hands them back. For example, a male look
    /// saved here is restored after switching to female and back.
    /// </summary>
    void ChangeGender()
    {  
      Dictionary<HeroBody.Element, int> currentElements = new Dictionary<HeroBody.Element, int>(SelectedParts);
      int tmpBodyColor = GameMaster.Hero.Body.GetBodyColorIndex();
      int tmpHairColor = GameMaster.Hero.Body.GetHairColorIndex();
      GameMaster.Hero.ChangeGender( _elementsOfOtherGender, _otherGenderBodyColor, _otherGenderHairColor, () =>
      {
	// If the panel was destroyed while the body loaded, the body is reset to the hero's real look
	// and items instead of touching the UI.
	if (this == null || this.Destroyed())
	{
	  HeroBodiesManager.MainHeroBody.ResetLook();
	  HeroBodiesManager.MainHeroBody.ResetItemsToCurrentOnes();
	  return;
	}
	_elementsOfOtherGender = currentElements;
	_otherGenderBodyColor = tmpBodyColor;
	_otherGenderHairColor = tmpHairColor;
	SetupSlots();
	SetDefaultLook( true );
	// Forced, so the switch is counted but no resource clean runs on this call.
	CheckLookSwitchCounter( true );
	_activeGenderChange = false;
      } );
    }

    void SetupHeroTextureSize()
    {
      if (_heroTexture == null) return;
      Vector2 posScale = GameMaster.Hero.Stats.Gender == HeroCharacteristics.Gender.Male
		 ? ManPositionAndScale
		 : FemalePositionAndScale;
      Vector3 heroPos = _heroTexture.localPosition;
      heroPos.y = posScale.y;
      _heroTexture.localPosition = heroPos;
      _heroTexture.localScale = new Vector3( posScale.x, posScale.x, posScale.x );
    }

    /// <summary>
    /// Each frame does two things: it eases the name panel toward its target, and it blinks a fake
    /// caret on the preview label while the name is empty.
    /// </summary>
    void Update()
    {
      if (_changeNamePanelPosition)
      {
	Vector2 target = _namePanel.anchoredPosition;
	if (_nameInput.isFocused)
	{
	  _targetNamePanelPosition = _namePanelPositionWithOpenedKeyboard;
	}
	// Lerp moves a fraction deltaTime times speed of the remaining distance each frame; with speed
	// 10 and deltaTime 0.016, the panel covers 16% of the remaining gap per frame.
	target.y = Mathf.Lerp( target.y, _targetNamePanelPosition.y, Time.deltaTime * _namePanelMoveSpeed );
	_namePanel.anchoredPosition = target;
      }

      bool hasName = !string.IsNullOrEmpty( _nameInput.text );

      if (!hasName || ( _nameInput.text == string.Empty && TouchScreenKeyboard.visible ))
      {
	string newName = TouchScreenKeyboard.visible ? string.Empty : Lexicon.Get(LexiconTags.I_BARBER_SHOP_TYPE_YOUR_NAME);

	// Time.time times 3 gives about three phases per second. At 0.4 s the value rounds to 1, which
	// is odd, so the caret is dropped. At 0.7 s it rounds to 2, which is even, so "|" is appended.
	// CarretSet ensures the label is rewritten only when the phase flips.
	if (Mathf.RoundToInt( Time.time * 3f ) % 2 == 1)
	{
	  if (CarretSet)
	  {
	    _name.text    = newName;
	    CarretSet = false;
	  }
	}
	else if (!CarretSet)
	{
	  _name.text    = newName + "|";
	  CarretSet = true;
	}
      }
    }

    /// <summary>
    /// Unity leaves enabled true when OnDisable comes from the GameObject being deactivated, so the
    /// commit logic runs only on panel deactivation, not when this component alone is disabled.
    /// </summary>
    protected override void OnDisable()
    {
      if (enabled)
      {
	// Stops the name panel tweens, which are created with Creator set to this.
	TweensManager.RemoveAllAnimationsByCreator( this );
	RenderTextureGenerator.OnParentDisable( _heroCamera );
	bool lookHaveChanged = IsLookChanged();
	// Only the shop commits the look here; creation sends its data through SendCreateHeroRequest.
	if (_mode != BarberShopMode.HeroCreation && lookHaveChanged)
	{
	  SendRequest();
	}
  
	if (_mode == BarberShopMode.HeroCreation)
	  lookHaveChanged = true;
  
	// Swaps the barber armour back to the hero's real items; the hero render is refreshed only if
	// something changed, and always in creation.
	SetDefaultLook( false, () =>
      {
	if (!lookHaveChanged)
	{
	  return;
	}
	HeroRenderGetter.RefreshHeroBody();
      } );
  
	_nameInput.onDeselect.RemoveListener(OnInputFieldFocusLost);
      }
      base.OnDisable();
    }

    protected void OnDestroy()
    {
      RenderTextureGenerator.OnParentDestroy( _heroCamera );
    }

    public override Rect BackButtonRect()
    {
      return new Rect( -123, -3, -223, -88 );
    }
 
    #endregion
    
    /// <summary>
    /// The local is true when the initial tutorial is completed, so the create and random-look
    /// buttons show only while it is not. In that case the top and bottom menus are hidden one
    /// frame later.
    /// </summary>
    void SetTutorialWidget()
    {
      bool tutorialIsNotDone = QLTutorialManager.IsTutorialCompleted( TutorialType.Initial );
      _createHeroButton.gameObject.SetActive( !tutorialIsNotDone );
      _randomLookButton.gameObject.SetActive( !tutorialIsNotDone );
      if (!tutorialIsNotDone)
      {
	GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( 1, () =>
	  {
	    GameMaster.Switcher.HideBottomMenu();
	    GameMaster.Switcher.HideTopMenu();
	  }, this ) );
      }
    }

    /// <summary>
    /// Runs on every text change, and once with null from ShowHeroNamePanel; the argument is
    /// ignored and _nameInput.text is read instead. Validity is checked before the text is
    /// uppercased.
    /// </summary>
    void InputToUpper( string txt )
    {
      _nameHint.gameObject.SetActive( _nameInput.text.Length == 0 );
      SetConfirmButton( IsHeroNameValid( _nameInput.text ) );
      _nameInput.text = _nameInput.text.ToUpper();
      if (_name == null)
	return;
      string txtName = _nameInput.text;
      bool   hasName = txtName.Length > 0;
      _name.text = hasName ? txtName : Lexicon.Get( LexiconTags.I_BARBER_SHOP_TYPE_YOUR_NAME );
      _name.color = hasName ? _nameColor : _nameHintColor;
    }

    /// <summary>
    /// There are two ways to pass. In the Asia region, at least 2 characters outside the range
    /// U+0000 to U+4DFF are enough. Otherwise the name needs 3 or more characters and at least one
    /// ASCII letter. "AB1" passes, while "12" and "A" fail.
    /// </summary>
    public static bool IsHeroNameValid( string text )
    {
      return ( GameplaySettings.Region.Get() == RegionType.Asia && Regex.Matches( text, @"[^\u0000-\u4DFF]" ).Count >= 2 )
	 || ( text.Length >= 3 && Regex.Matches( text, @"[a-zA-Z]" ).Count >= 1 );
    }

    void SetConfirmButton( bool active )
    {
      _confirmButton.IsEnabled = active;
      if (_confirmButtonAlphaCover != null)
      {
	_confirmButtonAlphaCover.gameObject.SetActive( !active );
      }
    }
    
    void SetButtons( bool active )
    {
      _confirmButton.IsEnabled = active;
      _generateNameButton.IsEnabled = active;
    }

    /// <summary>
    /// Writes the palette index into hero data, then recolours the body from that data.
    /// </summary>
    void OnColorSelected( bool skinColor, int index )
    {
      if (skinColor)
	SelectedBodyColorIndex = index;
      else
	SelectedHairColorIndex = index;
      RefreshHeroColors();
    }

    /// <summary>
    /// Stores the part id directly in hero BodyElements, indexed by the element's enum value, and
    /// re-applies all selected parts.
    /// </summary>
    void OnBodyPartSlotSelected( HeroBody.Element element, int id )
    {
      if (element == HeroBody.Element.Unknown)
      {
	GLog.Error( "Cant select slot because given element type is unknown" );
	return;
      }

      if (element == HeroBody.Element.Hair)
      {
	if (QLTutorialManager.IsTutorialCompleted( TutorialType.Initial ))
	{
	  QLAchievements.Instance.OnHaircutChanged();
	}
      }
      
      GameMaster.Hero.Data.BodyElements[(int) element] = id;
      RefreshHeroParts();
    }

    static string GetTitleByGroup( BodyPartGroup group )
    {
      switch (group)
      {
	case BodyPartGroup.Eyes:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_EYES);
	case BodyPartGroup.Eyebrows:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_EYEBROWS);
	case BodyPartGroup.Nose:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_FACE);	
	case BodyPartGroup.Hair:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_HAIRS);
	case BodyPartGroup.Facial:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_FACIAL_HAIR);
	case BodyPartGroup.Special:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_SPECIAL);
	case BodyPartGroup.HairColor:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_HAIR_COLOR);
	case BodyPartGroup.SkinColor:
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_SKIN_COLOR);
	// Groups without a mapping fall back to the face title after logging a warning.
	default:
	  Log.Message( MessageType.Warning, "There is no translation for this group: " + group );
	  return Lexicon.Get(LexiconTags.T_HERO_LOOK_FACE);
      }
    }

    void SetMode()
    {
      // A hero id of 0 means no server hero exists yet, which selects creation mode.
      _mode = (GameMaster.Hero.Data.Id == 0) ? BarberShopMode.HeroCreation : BarberShopMode.Shop;
    }

    /// <summary>
    /// onFinish runs when the body has applied either the barber armour template or the hero's
    /// current items.
    /// </summary>
    void SetDefaultLook(bool useBarberArmor, Action onFinish = null)
    {
      HeroBodiesManager.MainHeroBody.SetDefaultHeroLook();
      if (useBarberArmor)
      {
	HeroBodiesManager.MainHeroBody.SetForcedItems( onFinish, new List<GameObject> { _barberArmorTemplate } );
      }
      else
      {
	HeroBodiesManager.MainHeroBody.ResetItemsToCurrentOnes( onFinish );
      }
    }

    void SetDefaultShopView( BodyPartGroup group = BodyPartGroup.Eyes )
    {
      for (var i = 0; i < _tabs.Count; i++)
      {
	if (_tabs[i].GetGroup() == group)
	{
	  OpenTab( _tabs[i] );
	}
      }
    }

    void SetContent( bool loadHeroParts = true )
    {
      if (_tabs == null)
	return;

      SetupFemaleMaleSwitch();
      SetupSlots();

      if (_mode == BarberShopMode.Shop && loadHeroParts)
      {
	LoadHeroColors();
	LoadHeroParts();
      }
    }

    /// <summary>
    /// Runs over every tab. It activates each tab except Facial when the switch shows female, and
    /// fills content only for the current tab, because the per-tab setup methods return early for
    /// other tabs.
    /// </summary>
    void SetupSlots()
    {
      for (var i = 0; i < _tabs.Count; i++)
      {
	var group = _tabs[i].GetGroup();
	if (group == BodyPartGroup.Facial && !_isMaleBarberEnabledSwitch.Value)
	{
	  _tabs[i].gameObject.Deactivate();
	  continue;
	}

	_tabs[i].gameObject.Activate();

	if (group != BodyPartGroup.HairColor && group != BodyPartGroup.SkinColor)
	  SetupPartSlotsForTab( _tabs[i] );
	else
	{
	  if (group == BodyPartGroup.HairColor)
	    SetupHairColorSlots( _tabs[i] );

	  if (group == BodyPartGroup.SkinColor)
	    SetupBodyColorSlots( _tabs[i] );
	}
      }
    }

    void SetupHairColorSlots(QLBarberShopTab qlBarberShopTab)
    {
      if (qlBarberShopTab == null || qlBarberShopTab != _currentTab)
	return;
      
      SetupColorSlots( false );
    }

    void SetupBodyColorSlots(QLBarberShopTab qlBarberShopTab)
    {
      if (qlBarberShopTab == null || qlBarberShopTab != _currentTab)
	return;
      
      SetupColorSlots( true );
    }

    /// <summary>
    /// Clears both kinds of slot, then shows the colour grid with one slot per palette entry,
    /// marking the one equal to the selected index. An empty or missing palette logs an error and
    /// leaves the grid empty.
    /// </summary>
    void SetupColorSlots(bool skinColor)
    {
      DisableBodyPartSlots();
      DisableAllColorSlots();
      _grid.gameObject.Activate();
      _scroll.content = _grid;
      
      string    colorPalette = skinColor ? TAG_BODY_COLOR_LIST_NAME : TAG_HAIR_COLOR_LIST_NAME;
      var pallet = GetColors( colorPalette );
      if (pallet == null || pallet.Count <= 0)
      {
	GLog.Error( "there are no colors for tag ", colorPalette );
	return;
      }
      
      for (int j = 0, len = pallet.Count; j < len; j++)
      {
	var       colorInfo = pallet[j];
	QLBodyColorSlot colorSlot = GetColorSlot( j );
	if (colorSlot == null)
	{
	  continue;
	}

	colorSlot.gameObject.Activate();
	colorSlot.SetSlot( colorInfo.color, j, skinColor, OnColorSelected );
	colorSlot.IsSelected = skinColor ? (SelectedBodyColorIndex == j) : (SelectedHairColorIndex == j);
      }
    }

    void DisableAllColorSlots()
    {
      foreach (var keyValuePair in _spawnedColorSlots.Each())
      {
	keyValuePair.Value.gameObject.Deactivate();
      }
      _grid.gameObject.Deactivate();
    } 

    /// <summary>
    /// Returns the cached slot for index i or instantiates one under _grid. Returns null, and
    /// destroys the object, when the prefab lacks QLBodyColorSlot; callers skip that index.
    /// </summary>
    QLBodyColorSlot GetColorSlot(int i)
    {
      if (_spawnedColorSlots.TryGetValue( i, out var slot ))
      {
	return slot;
      }

      var go = Object.Instantiate( _bodyColorSlotPrefab, Vector3.zero, Quaternion.identity, _grid );
      if (go == null)
      {
	GLog.Error( "Couldn't instantiate slot for color" );
	return null;
      }
      
      go.gameObject.transform.localScale = Vector3.one;
      var colorSlot = go.GetComponent(typeof( QLBodyColorSlot )) as QLBodyColorSlot;
      if (colorSlot == null)
      {
	Object.Destroy( go );
	GLog.Error( "Couldn't instantiate slot for color it don't have correct behaviour" );
	return null;
      }

      _spawnedColorSlots[i] = colorSlot;
      return colorSlot;
    }

    /// <summary>
    /// Rebuilds the loop grid from the parts of the tab's element; the grid itself creates and
    /// fills slots through the two delegates.
    /// </summary>
    void SetupPartSlotsForTab(QLBarberShopTab qlBarberShopTab)
    {
      if (qlBarberShopTab == null)
      {
	GLog.Error( "Given ql baber shop tab is null" );
	return;
      }
      
      if (qlBarberShopTab != _currentTab)
	return;

      DisableAllColorSlots();
      _loopGrid.RemoveAllGridItems();
      _loopGrid.gameObject.Activate();
      _scroll.content = _loopGrid.GetComponent<RectTransform>();

      var element = qlBarberShopTab.GetElementType();
      if (element == HeroBody.Element.Unknown)
      {
	GLog.Error( "qlBarberShopTab has unknown element type" );
	return;
      }

      var bodyParts = GetBodyPartsForElement(element);
      if (bodyParts == null || bodyParts.Count <= 0)
      {
	return;
      }

      for (int j = 0, len = bodyParts.Count; j < len; j++)
      {
	var bodyPart = bodyParts[j];
	if (bodyPart == null)
	{
	  continue;
	}

	_loopGrid.AddGridItem( bodyPart );
      }

      _loopGrid.Reposition();
    }
    
    void DisableBodyPartSlots()
    {
      _loopGrid.RemoveAllGridItems();
      _loopGrid.gameObject.Deactivate();
    }

    /// <summary>
    /// The switch value, not the hero's stored gender, selects the female or male barber shop data.
    /// In shop mode the first argument is true.
    /// </summary>
    List<BodyPart> GetBodyParts()
    {
      var parts = !_isMaleBarberEnabledSwitch.Value
	 ? GameMaster.World.FemaleBarberShop.GetBodyParts( _mode == BarberShopMode.Shop, true )
	 : GameMaster.World.BarberShop.GetBodyParts( _mode == BarberShopMode.Shop, true );
      if (parts == null)
      {
	Log.Message( MessageType.Error, "Can't get body parts from barbershop" );
      }
      return parts;
    }

    /// <summary>
    /// Filters the full part list down to one element type, keeping the catalog order. If
    /// GetBodyParts returns null, the count read below throws.
    /// </summary>
    List<BodyPart> GetBodyPartsForElement(HeroBody.Element element)
    {
      if (element == HeroBody.Element.Unknown)
      {
	return null;
      }

      var parts        = new List<BodyPart>();
      var allBodyParts = GetBodyParts();

      for (int i = 0, len = allBodyParts.Count; i < len; i++)
      {
	var bodyPart = allBodyParts[i];
	if (bodyPart.BodyElement == element)
	{
	  parts.Add( bodyPart );
	}
      }

      return parts;
    }

    /// <summary>
    /// Looks up the palette by name and returns its colour list, which the caller checks for null
    /// or empty.
    /// </summary>
    static List<PygmyMonkey.ColorPalette.ColorInfo> GetColors(string paletteName)
    {
      var pallete = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.getPaletteIndexFromName(paletteName);
      return (PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[pallete].colorInfoList);
    }

    /// <summary>
    /// Returns quietly while the body is still loading; otherwise each selected element is pushed
    /// to the body behaviour and the switch is counted.
    /// </summary>
    void RefreshHeroParts()
    {
      if (HeroBodiesManager.MainHeroBody == null)
      {
	return;
      }

      if (HeroBodiesManager.MainHeroBody.CurrentBody == null)
      {
	Log.Message( MessageType.Info, "Current body of HeroBodyBehaviour is null. (probably still loading)" );
	return;
      }
      BodyBehaviour body = HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour;
      if (body == null)
      {
	return;
      }

      foreach (var pair in SelectedParts.Each())
      {
	body.SetLookElement( pair.Key, pair.Value );
      }

      CheckLookSwitchCounter();

    }

    /// <summary>
    /// Every call increments the counter. A forced call always returns after counting; otherwise,
    /// on reaching the limit, the counter resets and ResourceLoader.Clean runs. With the limit of
    /// 5, the fifth unforced switch since the last reset triggers the clean.
    /// </summary>
    void CheckLookSwitchCounter(bool force = false)
    {

      _lookSwitchCounter++;
	   
      // The two constants hold the same value, so either branch gives a limit of 5.
      int maxLookSwitch = (Device.GetMemoryEfficiency() != Device.MemoryEfficiency.High)
         ? HIGH_MEMORY_DEVICES_POSSIBLE_LOOK_SWITCH_WITHOUT_UNLOAD
         : LOW_MEMORY_DEVICES_POSSIBLE_LOOK_SWITCH_WITHOUT_UNLOAD;

      if (_lookSwitchCounter < maxLookSwitch || force)
	 return;

      _lookSwitchCounter = 0;
      ResourceLoader.Clean();
    }    
    
    void RefreshHeroColors()
    {
      if (HeroBodiesManager.MainHeroBody == null)
      {
	return;
      }

      HeroBodiesManager.MainHeroBody.RefreshColors();
    }

    /// <summary>
    /// After 0.4 s the panel target returns to the hidden-keyboard position. Update overrides the
    /// target again while the field is still focused.
    /// </summary>
    void OnInputFieldFocusLost(string inputText)
    {
      GameMaster.Jobs.AddJob( Job.CreateDelayedSec( 0.4f, () =>
      {
	if (this == null || this.Destroyed())
	  return;
	_targetNamePanelPosition  = _namePanelPositionWithHideKeyboard;
      }, this ) );
    }

    /// <summary>
    /// The panel slides up from one panel height below rest to zero in 0.2 s after a 0.2 s delay,
    /// then onShow runs; the background fades in from 0.6 s. Both tweens are tied to this so
    /// OnDisable can stop them.
    /// </summary>
    void AnimateHeroName(Action onShow = null)
    {
      _namePanel.gameObject.Activate();
      Vector2 nameOffscreen = new Vector2( 0, -_namePanel.sizeDelta.y );
      new TweenAnchoredPosition( _namePanel, nameOffscreen, Vector2.zero )
      {
	Delay = 0.2f,
	Time = 0.2f,
	OnFinish = () =>
	{
	  onShow?.Invoke();
	},
	Creator = this
      }.Play();
      if (_nameBackground == null)
	 return;
      _nameBackground.gameObject.Activate();
      _nameBackground.alpha = 0f;
      new TweenCanvasGroupAlpha( _nameBackground, 0f, 1f )
      {
	Delay = 0.6f,
	Time = 0.5f,
	Creator = this
      }.Play();
    }

    #region CALLBACKS

    /// <summary>
    /// After randomizing, the armour is re-applied and the visible tab is refreshed: part tabs
    /// redraw in place, while colour tabs are rebuilt so the selection mark follows the new colour.
    /// </summary>
    public void RandomizeLook()
    {
      GameMaster.Hero.RandomizeLook();
      SetDefaultLook( true );
      CheckLookSwitchCounter( true );
      if (QLTutorialManager.IsTutorialCompleted( TutorialType.Initial ) )
      {
	QLAchievements.Instance.OnHaircutChanged();  
      }

      if (_loopGrid != null && _currentTab != null && _currentTab._group != BodyPartGroup.HairColor &&
	  _currentTab._group != BodyPartGroup.SkinColor)
      {
	_loopGrid.RefreshCurrent( false );
      }

      else if (_currentTab != null && _currentTab._group == BodyPartGroup.HairColor)
      {
	SetupHairColorSlots( _currentTab );
      }

      else if (_currentTab != null && _currentTab._group == BodyPartGroup.SkinColor)
      {
	SetupBodyColorSlots( _currentTab );
      }
    }

    /// <summary>
    /// While any tutorial is active, the tutorial is notified instead of opening the name panel.
    /// </summary>
    public void AcceptHeroLook()
    {
      if (!QLTutorialManager.Instance.IsAnyTutorialActive())
      {
	ShowHeroNamePanel();
      }
      else
      {
	GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
      }
    }

    public void ShowHeroNamePanel()
    {
      var region = GameplaySettings.Region.Get();
      // Asia allows any characters; other regions limit the field to alphanumeric input, matching
      // the two rules in IsHeroNameValid.
      _nameInput.contentType = region == RegionType.Asia ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Alphanumeric;
      AnimateHeroName(ActivateInputField);
      InputToUpper( null );
    }

    void ActivateInputField()
    {
      _changeNamePanelPosition = true;
      _nameInput.ActivateInputField();
    }

    /// <summary>
    /// When no tab is current yet, the given tab is made current first so it can be toggled off and
    /// on without a null tab. ResourceLoader.Clean runs on every tab change.
    /// </summary>
    public void OpenTab(QLBarberShopTab tab)
    {
      if (tab == null)
      {
	Log.Message( MessageType.Warning, "OpenTab parameter is null." );
	return;
      }
      if (_currentTab == null)
      {
	_currentTab = tab;
      }

      _currentGroup = tab.GetGroup();

      if (_currentGroup != BodyPartGroup.Unknown)
      {
	_tabTitleLabel.text = GetTitleByGroup( _currentGroup );
      }

      _currentTab.Toggle( false );
      _currentTab = tab;
      _currentTab.Toggle( true );

      if (!_dontRefreshSlots)
      {
	SetupSlots();
      }
      ResourceLoader.Clean();
    }

    /// <summary>
    /// Disables input during the server check. On failure, or when the name is taken, the block is
    /// ended here; on a free name SendCreateHeroRequest takes over ending it. The typed name is
    /// kept in _originalNick for GenerateNick.
    /// </summary>
    public void CheckName()
    {
      _originalNick = _nameInput.text;
      if (_generateNameButton != null)
	 _generateNameButton.IsEnabled = false;
      SetConfirmButton( false );
      InputBlocker.StartBlocking( BlockGroup.Loading );
      GameMaster.Network.SendRequest(new UserCheckNameRequest( _nameInput.text ), request =>
      {
	SetConfirmButton( true );
	if (!request.IsSucces())
	{
	  InputBlocker.EndBlocking( BlockGroup.Loading );
	  return;
	}

	if (NameInUse)
	{
	  InputBlocker.EndBlocking( BlockGroup.Loading );
	  AlertManager.Instance.ShowUntranslatedAlert( NameError );
	  
	  // The generate button is revealed only when the server has proposals to offer.
	  var nicks              = Di.Resolve<ProposedNicks>();
	  if(nicks.HasAnyNicksToPropose() && _generateNameButton != null)
	  {
	    _generateNameButton.gameObject.SetActive(true); 
	    _generateNameButton.IsEnabled = true;
	  }
	}
	else
	{
	  SendCreateHeroRequest();
	}
      } );
    }

    /// <summary>
    /// Takes the next proposed nick. When proposals are exhausted (null), the original name is
    /// checked again; on success the proposal index is reset and the first proposal is used,
    /// cycling through the list again.
    /// </summary>
    public void GenerateNick()
    {
      var    nicks    = Di.Resolve<ProposedNicks>();
      string nextNick = nicks.GetNextProposedNick();

      if (nextNick == null)
      {
	SetButtons(false);
	GameMaster.Network.SendRequest(new UserCheckNameRequest(_originalNick), request =>
	{
	  if(this == null)
	  {
	    return;
	  }
	  
	  SetButtons(true);
	  if(request.IsSucces())
	  {
	    nicks.ResetLastNickIndex();
	    nextNick = nicks.GetNextProposedNick();
	    if(!string.IsNullOrEmpty(nextNick))
	    {
	      _nameInput.text = nextNick;
	    }
	  }
	} );
      }
      else if(!string.IsNullOrEmpty(nextNick))
      {
	_nameInput.text = nextNick;	
      }
    }

    /// <summary>
    /// Ends the loading block and stops if the panel or its name widgets were destroyed, or if the
    /// name is empty, since the block was started in CheckName.
    /// </summary>
    void SendCreateHeroRequest()
    {
      if (this == null
	 || this.Destroyed()
	 || _nameInput == null
	 || _nameInput.Destroyed()
	 || _namePanel == null
	 || _namePanel.Destroyed())
      {
	InputBlocker.EndBlocking( BlockGroup.Loading );
	return;
      }

      _changeNamePanelPosition = false;

      SetConfirmButton( false );
      if (string.IsNullOrEmpty( _nameInput.text.ToUpper() ))
      {
	InputBlocker.EndBlocking( BlockGroup.Loading );
	AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_HERO_CREATE_USER_NAME_IS_EMPTY);
	Log.Message( MessageType.Warning, "Check of user name went wrong because input name label is empty." );
	return;
      }

      _namePanel.gameObject.SetActive( false );
      if (_nameBackground != null)
	_nameBackground.gameObject.SetActive( false );

      // The gender comes from the switch, and facial hair is sent as 0 for a female hero.
      GameMaster.Network.SendRequest(new UserCreateRequest( _nameInput.text.ToUpper(),
	 _isMaleBarberEnabledSwitch.Value ? HeroCharacteristics.Gender.Male : HeroCharacteristics.Gender.Female,
	 SelectedParts[HeroBody.Element.Hair],
	 SelectedParts[HeroBody.Element.Eyes],
	 0,
	 SelectedParts[HeroBody.Element.Nose],
	 SelectedParts[HeroBody.Element.Eyebrows],
	 SelectedParts[HeroBody.Element.FaceSpecial],
	 _isMaleBarberEnabledSwitch.Value ? SelectedParts[HeroBody.Element.FacialHair] : 0,
	 SelectedBodyColorIndex,
	 SelectedHairColorIndex ),
	 request =>
	 {
	   SetConfirmButton( true );
	   if (request.IsSucces())
	   {
	     // The block ends only after the user data is reloaded, then the tutorial is advanced,
	     // creation is flagged and the city screen opens.
	     HeroLoader.LoadUser(() =>
	     {
	       InputBlocker.EndBlocking( BlockGroup.Loading );
	       GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
	       GameplaySettings.HeroCreated.Set(true);
	       GameMaster.Switcher.ShowCityScreen();
	     });
	   }
	   else
	   {
	     InputBlocker.EndBlocking( BlockGroup.Loading );
	     GameMaster.Alerts.AddAlert( Lexicon.Get(LexiconTags.I_ALERT_HERO_CREATION_PROBLEM), Lexicon.Get(LexiconTags.I_ALERT_CANT_CREATE_HERO), Lexicon.Get( LexiconTags.B_TRY_AGAIN ) );
	   }
	 } );
    }

    /// <summary>
    /// Reads the hero's six element indices, writes them through SelectedParts, and records them as
    /// the baseline ids used by IsLookChanged.
    /// </summary>
    void LoadHeroParts()
    {
      var hairIndex     = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Hair);
      var facialIndex   = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.FacialHair);
      var noseIndex     = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Nose);
      var backEyesIndex = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Eyes);
      var eyebrowsIndex = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.Eyebrows);
      var frontEyesIndex = GameMaster.Hero.Body.GetElementIndex(HeroBody.Element.FaceSpecial);

      SelectedParts.Clear();
      _currentPartsIds.Clear();
      SelectedParts[HeroBody.Element.Hair]        = hairIndex;
      SelectedParts[HeroBody.Element.FacialHair]  = facialIndex;
      SelectedParts[HeroBody.Element.Nose]        = noseIndex;
      SelectedParts[HeroBody.Element.Eyes]  = backEyesIndex;
      SelectedParts[HeroBody.Element.Eyebrows]    = eyebrowsIndex;
      SelectedParts[HeroBody.Element.FaceSpecial] = frontEyesIndex;
      
      foreach (var bodyPart in SelectedParts)
      {
	_currentPartsIds.Add(bodyPart.Value);
      }
    }

    /// <summary>
    /// Converts the hero's actual colours to palette indices, writes them to hero data, and saves
    /// them as the colour baseline.
    /// </summary>
    void LoadHeroColors()
    {
      var bodyColor = GameMaster.Hero.Body.GetBodyColor();
      var hairColor = GameMaster.Hero.Body.GetHairColor();

      SelectedHairColorIndex = GetHairColorIndex( hairColor );
      SelectedBodyColorIndex = GetBodyColorIndex( bodyColor );

      _currentHairColorIndex = SelectedHairColorIndex;
      _currentBodyColorIndex = SelectedBodyColorIndex;
    }

    public void OpenNameingRules()
    {
      PopupManager.Instance.ShowPopup(PopupType.NameingRules);
    }

    /// <summary>
    /// Copies the selected parts into hero data and collects the non-zero ids. A changed gender
    /// sends ChangeSexRequest, otherwise BarbershopBuyMultiRequest, both with the current colour
    /// indices.
    /// </summary>
    void SendRequest()
    {
      _currentPartsIds.Clear();
      foreach( var pair in SelectedParts.Each())
      {
        GameMaster.Hero.Data.BodyElements[(int)pair.Key] = pair.Value;
	
	if( pair.Value != 0)
	  _currentPartsIds.Add(pair.Value);
      }

      if (GameMaster.Hero.Data.Gender != _initGender)
      {
	GameMaster.Network.SendRequest(new ChangeSexRequest(_currentPartsIds, SelectedHairColorIndex,
	   SelectedBodyColorIndex));
      }
      else
      {
	GameMaster.Network.SendRequest(new BarbershopBuyMultiRequest(_currentPartsIds, SelectedHairColorIndex,
	   SelectedBodyColorIndex));	
      }
    }

    /// <summary>
    /// A change means a different gender, a different colour index, or any selected part id missing
    /// from the baseline list.
    /// </summary>
    bool IsLookChanged()
    {
      if (_initGender != GameMaster.Hero.Data.Gender)
      {
        return true;
      }

      if (SelectedHairColorIndex != _currentHairColorIndex)
      {
        return true;
      }
  
      if (SelectedBodyColorIndex != _currentBodyColorIndex)
      {
        return true;
      }
  
      foreach (var look in SelectedParts)
      {
        if (!_currentPartsIds.Contains(look.Value))
        {
          return true;
        }
      }

      return false;
    }

    #endregion

    int  GetBodyColorIndex(Color color)
    {
      return GetColorIndex(color, TAG_BODY_COLOR_LIST_NAME);
    }
    int  GetHairColorIndex(Color color)
    {
      return GetColorIndex( color, TAG_HAIR_COLOR_LIST_NAME );
    }
    
    Color GetBodyColorByIndex(int index)
    {
      return GetColorByIndex( index, TAG_BODY_COLOR_LIST_NAME );
    }

    Color GetHairColorByIndex(int index)
    {
      return GetColorByIndex( index, TAG_HAIR_COLOR_LIST_NAME );     
    }

    /// <summary>
    /// Out-of-range indices or a missing palette log an error and give white.
    /// </summary>
    static Color GetColorByIndex( int index, string palleteName )
    {
      var pallete = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.fromName(palleteName);
      if (pallete != null && pallete.colorInfoList != null && index >= 0 && pallete.colorInfoList.Count > index)
      {
	return pallete.colorInfoList[index].color;
      }
      GLog.Error( "Color list for hero is null or doesn't contain given index", "index, name : ", index, " ", palleteName );
      return Color.white;
    }
    
    /// <summary>
    /// A missing palette gives index 0; otherwise HeroBody.IndexOfColor finds the colour in the
    /// list.
    /// </summary>
    static int GetColorIndex(Color color, string palleteName)
    {
      var pallete = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.fromName(palleteName);

      if (pallete == null)
      {
	Log.Message( MessageType.Error, "Color list for hero is null" );
	return 0;
      }
      return HeroBody.IndexOfColor( pallete.colorInfoList, color );
    }

    /// <summary>
    /// Fills a recycled slot with a part and marks it selected when its ID equals the hero's
    /// current id for that element; elements with no entry are shown unselected.
    /// </summary>
    void OnUpdateGridItemDelegate( object item, MonoBehaviour monoBehaviour, int slotIndex )
    {
      if (transform == null || transform.Destroyed())
      {
	return;
      }
      
      var slot = monoBehaviour as QLBodyPartSlot;
      if (slot == null)
      {
	GLog.Warning("QLBodyPartSlot is null in ql horizontal loop grid");
	return;
      }
      
      var bodyPart = item as BodyPart;
      if (bodyPart == null)
      {
	GLog.Warning( "Given BodyPart is null" );
	return;
      }
      
      slot.SetSlot( bodyPart, OnBodyPartSlotSelected );
      slot.gameObject.Activate();
      if (SelectedParts.TryGetValue( bodyPart.BodyElement, out var selectedIndex ))
      {
	slot.IsSelected = bodyPart.ID == selectedIndex;
      }
      else
      {
	slot.IsSelected = false;
      }
    }

    /// <summary>
    /// Creates a new slot for the loop grid with a reset local transform. Returns null, destroying
    /// the object, when the prefab lacks QLBodyPartSlot.
    /// </summary>
    MonoBehaviour OnGridItemCreateDelegate()
    {
      var go = Object.Instantiate( _bodyPartSlotPrefab );
      if (go == null)
      {
	GLog.Error( "couldn't instantiate qlbodyPartSlot" );
	return null;
      }

      var slot = go.GetComponent( typeof( QLBodyPartSlot ) ) as QLBodyPartSlot;
      if (slot == null)
      {
	Object.Destroy( go );
	GLog.Error( "couldn't instantiate qlbodyPartSlot spawned slot don't havee correct component" );
	return null;
      }

      slot.transform.localScale       = Vector3.one;
      slot.transform.localEulerAngles = Vector3.zero;
      slot.transform.localPosition    = Vector3.zero;
      return slot;
    }

    #region DATA_STRUCTURES

    /// <summary>
    /// HeroCreation is chosen when the hero id is 0, and Shop otherwise.
    /// </summary>
    enum BarberShopMode
    {
      HeroCreation = 0,
      Shop = 1
    }

    #endregion
  }
}
