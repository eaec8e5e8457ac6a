/*
 * Shows a small details popup for one gear item while the player holds a single touch. Show reads
 * an optional Config, fills the texts and quality color and reuses one spawned icon; after that,
 * Update closes the popup once the touch is no longer a single touch, and otherwise moves the
 * container each frame to one of two heights depending on where the finger is.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
public class QLItemUsableDetailsPopupBehaviour : GenericPopupBehaviour
{
    public class Config
    {
        public GearItem Item;
        public bool     ShowAmount;
    }

    [SerializeField] private TextMeshProUGUI            _quality;
    [SerializeField] private TextMeshProUGUI            _name;
    [SerializeField] private TextMeshProUGUI            _description;
    [SerializeField] private UUITextMeshProColorPalette _colorPalette;
    [SerializeField] private RectTransform              _iconParent;
    [SerializeField] private GameObject                 _iconPrefab;
    [SerializeField] private RectTransform              _container;
    [SerializeField] private float                      _bottomLocation;
    [SerializeField] private float                      _topLocation;

    [SerializeField, Range(0, 1)]
    private float _switchCenterPosition = 0.5f;

    private QLItemIcon _icon;
    private GearItem   _item;
    private bool       _showAmount;

    public override TweenBase Show(object parameter)
    {
        // Cleared first so that a parameter that is not a Config shows the empty state instead of
        // the previous item; _showAmount is not reset and keeps its last value.
        _item = null;

        if (parameter is Config config)
        {
            _item        = config.Item;
            _showAmount = config.ShowAmount;
        }

        Setup();
        UpdatePosition();

        return base.Show(parameter);
    }

    protected void Update()
    {
        // Any touch state other than a single touch dismisses the popup, so it stays open only
        // while one finger is held.
        if (!GestureRecognizer.IsSingleTouch())
        {
            CloseSelf();
            return;
        }

        UpdatePosition();
    }

    private void Setup()
    {
        // A null item is only logged; setup still runs, and SetItemContent blanks the texts and
        // sets color index 0.
        if (_item == null)
        {
            Log.Message(MessageType.Warning, "Item is null");
        }

        SetItemContent();
        SetItemIcon();
    }

    private void SetItemContent()
    {
        if (_item == null)
        {
            _name.text        = string.Empty;
            _quality.text     = string.Empty;
            _description.text = string.Empty;
            _colorPalette.ColorIndex = 0;
            _colorPalette.updateColor();
            return;
        }

        _name.text        = _item.Name.ToUpperInvariant();
        _quality.text     = Lexicon.GetItemQuality(_item.Quality);
        _description.text = _item.Description ?? string.Empty;
        _colorPalette.ColorIndex = _item.GetQualityColorIndex();
        _colorPalette.updateColor();
    }

    private void SetItemIcon()
    {
        // The icon is instantiated once under _iconParent and reused by later Shows; scale and
        // position are reset so the parent places it.
        if (_icon == null)
        {
            var spawnedObject = Instantiate(_iconPrefab, Vector3.zero, Quaternion.identity);

            if (spawnedObject != null)
            {
                var transform = spawnedObject.transform;
                transform.SetParent(_iconParent);
                transform.localScale    = Vector3.one;
                transform.localPosition = Vector3.zero;

                _icon = spawnedObject.GetComponent<QLItemIcon>();
            }
        }

        if (_icon != null)
        {
            // The amount badge is removed unless ShowAmount was set. The level is hidden for guild
            // banners and when there is no item.
            _icon.Set(new QLItemIcon.Config
            {
                Item              = _item, 
                IconSize          = 130,
                ElementsToRemove  = _showAmount ? 0 : QLItemIcon.RemovableElement.Amount,
                EventType         = GameEventType.Unknown,
                ShowLevel         = _item != null && _item.Slot != GearItem.EquipSlot.GuildBanner
            });
        }
    }

    protected virtual void UpdatePosition()
    {
        if (!GestureRecognizer.IsAnyTouch())
        {
            return;
        }

        // Screen y grows upward. With a 1920-pixel-high screen and _switchCenterPosition 0.5, a
        // touch at y 1200 is above 960, so the container goes to _bottomLocation; a touch at y 400
        // puts it at _topLocation.
        var pos = GestureRecognizer.CurrentPosition().y;
        _container.anchoredPosition =
            pos > Screen.height * _switchCenterPosition
            ? new Vector2(0, _bottomLocation)
            : new Vector2(0, _topLocation);
    }
}
}
