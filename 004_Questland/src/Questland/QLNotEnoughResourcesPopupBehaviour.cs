/*
 * Popup that tells the player they lack a resource and offers up to three buttons leading to
 * places where it can be obtained. Show takes either a settings asset or a uint template id that
 * it looks up in the predefined list. It then checks the settings, builds a GearItem from the
 * template and fills the view. Any failed check calls FastClose, which sets a flag that makes Hide
 * skip its animation. Setup chooses the gold, upgrade currency or generic item view and sets the
 * texts and buttons. OnButtonPressed opens the button's place only when that screen is unlocked.
 */
using DataEntity;
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNotEnoughResourcesPopupBehaviour : GenericPopupBehaviour
    {
        [Header("Predefined configs")]
        [SerializeField] private NotEnoughResourcesPopupPredefinedSettings _popupPredefinedSettings = null;

        [Header("View Containers")]
        [SerializeField] private GameObject _goGold = null;
        [SerializeField] private GameObject _goEternium = null;
        [SerializeField] private GameObject _goItem = null;

        [Header("Textfields")]
        [SerializeField] private TextMeshProUGUI _tfItemName = null;
        [SerializeField] private TextMeshProUGUI _tfItemDesc = null;

        [Header("Buttons")]
        [SerializeField] private HorizontalLayoutGroup _buttonContainerLayout;
        /// <summary>
        /// Button rows matched by index to the settings' Buttons. At least three are needed for
        /// popups that use three buttons, and the id passed to OnButtonPressed indexes the same
        /// list.
        /// </summary>
        [SerializeField] private QLNotEnoughResourcesButtonGroupBehaviour[] _buttons = null;

        [Header("Icon Containers")]
        [SerializeField] private RectTransform _mainItemIconParent = null;

        [Header("Assets")]
        [SerializeField] private Sprite _spriteGold = null;
        [SerializeField] private Sprite _spriteEternium = null;
        [SerializeField] private Sprite _spriteItemBackground = null;

        /// <summary>
        /// Set by FastClose so that Hide returns no tween, and reset at the start of every Show.
        /// </summary>
        private bool _overrideHideAnimation = false;
        private GearItem _item = null;
        /// <summary>
        /// Main item icon, created once and reused on later shows.
        /// </summary>
        private QLItemIcon _itemIcon = null;
        private NotEnoughResourcesPopupSettings _settings = null;


        public override TweenBase Show(object parameter)
        {
            _overrideHideAnimation = false;
            // Starts fully transparent, so a popup that a check below closes at once is not drawn.
            GetComponent<CanvasGroup>().alpha = 0f;
            if (parameter is NotEnoughResourcesPopupSettings)
            {
                _settings = parameter as NotEnoughResourcesPopupSettings;
            }
            else if (parameter is uint)
            {
                // Linear search over the predefined list; only the first entry with a matching
                // template id is used.
                for (int i = 0; i < _popupPredefinedSettings.Popups.Length; i++)
                {
                    if ((uint)parameter == _popupPredefinedSettings.Popups[i].ItemTplId)
                    {
                        _settings = _popupPredefinedSettings.Popups[i];
                        break;
                    }
                }

                if (_settings == null)
                {
                    AlertManager.Instance.ShowAlert("I_NOT_ENOUGH_ITEMS");
                    GLog.Warning(string.Format("QLNotEnoughResourcePopup can not be displayed with given item. (TemplateId: {0}", (uint)parameter));
                    FastClose();
                    // Returning null instead of the base tween tells the caller that nothing is
                    // animating in.
                    return null;
                }
            }

            if (_settings == null)
            {
                GLog.Warning("QLNotEnoughResourcePopup can not be displayed without NotEnoughResourcesPopupSettings object.");
                FastClose();
                return null;
            }

            // A template id of 0 is rejected before any item is created.
            if (_settings.ItemTplId == 0)
            {
                GLog.Warning("QLNotEnoughResourcePopup can not be displayed without a Item Template ID.");
                FastClose();
                return null;
            }

            // The item is built only to read its template id, name, description and icon.
            _item = GearItem.CreateItem(_settings.ItemTplId);
            if (_item == null)
            {
                GLog.Warning("QLNotEnoughResourcePopup failed to create a proper GearItem based on Item Template ID (" + _settings.ItemTplId + ").");
                FastClose();
                return null;
            }

            Setup();

            return base.Show(parameter);
        }

        public override TweenBase Hide()
        {
            if (_overrideHideAnimation)
                return null;
            return base.Hide();
        }

        private void FastClose()
        {
            // The flag must be set before CloseSelf so the Hide call it triggers skips the
            // animation.
            _overrideHideAnimation = true;
            CloseSelf();
        }

        private void Setup()
        {
            _goGold.Deactivate();
            _goEternium.Deactivate();
            _goItem.Deactivate();

            // Gold and the item upgrade currency have their own fixed views; any other item uses
            // the generic view with an icon.
            if (_item.TemplateID == GameMaster.World.Config.GoldTplId)
            {
                _goGold.Activate();
            }
            else if (_item.TemplateID == GameMaster.World.Config.ItemUpgradeCurrencyTplId)
            {
                _goEternium.Activate();
            }
            else
            {
                _goItem.Activate();
                SetIcon(_item, _mainItemIconParent, ref _itemIcon);
            }

            // An empty translation tag falls back to the item's own name in upper case, and below
            // to its own description.
            if (!string.IsNullOrEmpty(_settings.ItemNameTranslation))
            {
                _tfItemName.text = Lexicon.GetByTextTag(_settings.ItemNameTranslation, _settings.ItemNameTranslationParameters);
            }
            else
            {
                _tfItemName.text = _item.Name.ToUpper();
            }

            if (!string.IsNullOrEmpty(_settings.ItemDescriptionTranslation))
            {
                _tfItemDesc.text = Lexicon.GetByTextTag(_settings.ItemDescriptionTranslation, _settings.ItemDescriptionTranslationParameters);
            }
            else
            {
                _tfItemDesc.text = _item.Description;
            }

            for (int i = 0; i < _buttons.Length; i++)
            {
                // All rows are hidden first so rows used by a previous popup with more buttons do
                // not stay visible.
                _buttons[i].gameObject.SetActive(false);
            }

            if (_settings.Buttons.Length > 3)
            {
                GLog.Warning("QLNotEnoughResourcePopup can not handle more than three buttons.");
            }

            // Capped at three. For example, five configured buttons log a warning and only the
            // first three are set up.
            for (int i = 0, j = _settings.Buttons.Length > 3 ? 3 : _settings.Buttons.Length; i < j; i++)
            {
                SetupButton(_buttons[i], _settings.Buttons[i]);
            }

            // Zero buttons fall through both checks and get SpacingWithThreeButtons.
            _buttonContainerLayout.spacing = _settings.Buttons.Length == 1 ? 0 : (_settings.Buttons.Length == 2 ? _settings.SpacingWithTwoButtons : _settings.SpacingWithThreeButtons);
        }

        /// <summary>
        /// Fills one button row and turns it on. Without a title it returns before turning it on,
        /// so the row stays hidden because Setup has already hidden it, although its color and
        /// content type are already set.
        /// </summary>
        private void SetupButton(QLNotEnoughResourcesButtonGroupBehaviour buttonGroup, NotEnoughResourcesButtonSettings buttonSettings)
        {
            buttonGroup.Button.SetColor(buttonSettings.Color);
            buttonGroup.Button.SetContentType(buttonSettings.ContentType);

            if (string.IsNullOrEmpty(buttonSettings.TitleLexiconTag))
            {
                GLog.Warning("QLNotEnoughResourcePopup button has to have title to be presented.");
                return;
            }
            buttonGroup.Button.UpdateContent(Lexicon.GetByTextTag(buttonSettings.TitleLexiconTag), buttonSettings.Price, buttonSettings.Icon, buttonSettings.Price2, buttonSettings.Icon2);

            // hide descriptions
            buttonGroup.SmallDescriptionTF.enabled = false;
            buttonGroup.SmallStillLeftTF.enabled = false;
            buttonGroup.BigDescriptionTF.enabled = false;
            
            // A flag whose text tag is empty leaves that field hidden.
            if (buttonSettings.UseBigDescription)
            {
                if (!string.IsNullOrEmpty(buttonSettings.BigDescriptionTranslation))
                {
                    buttonGroup.BigDescriptionTF.enabled = true;
                    buttonGroup.BigDescriptionTF.text = Lexicon.GetByTextTag(buttonSettings.BigDescriptionTranslation, buttonSettings.BigDescriptionTranslationParameters);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(buttonSettings.SmallDescriptionTranslation))
                {
                    buttonGroup.SmallDescriptionTF.enabled = true;
                    buttonGroup.SmallDescriptionTF.text = Lexicon.GetByTextTag(buttonSettings.SmallDescriptionTranslation, buttonSettings.SmallDescriptionTranslationParameters);
                }

                if (!string.IsNullOrEmpty(buttonSettings.SmallStillLeftTranslation))
                {
                    buttonGroup.SmallStillLeftTF.enabled = true;
                    buttonGroup.SmallStillLeftTF.text = Lexicon.GetByTextTag(buttonSettings.SmallStillLeftTranslation, buttonSettings.SmallStillLeftTranslationParameters);
                }
            }

            // The get-extra line needs both the flag and a non-empty tag. Its icon shows the same
            // item as the main view.
            if (buttonSettings.UseGetExtra && !string.IsNullOrEmpty(buttonSettings.GetExtraTranslation))
            {
                buttonGroup.GetXIconParent.gameObject.Activate();
                SetIcon(_item, buttonGroup.GetXIconParent, ref buttonGroup.GetXIcon);
                buttonGroup.GetXTF.enabled = true;
                buttonGroup.GetXTF.text = Lexicon.GetByTextTag(buttonSettings.GetExtraTranslation, buttonSettings.GetExtraTranslationParameters);
            }
            else
            {
                buttonGroup.GetXIconParent.gameObject.SetActive(false);
                buttonGroup.GetXTF.enabled = false;
            }

            buttonGroup.gameObject.Activate();
        }

        /// <summary>
        /// Hides any existing icon when the item or parent is missing. Otherwise it creates the
        /// icon on first use, turns on the icon and its parent, and sizes it to the parent's width.
        /// Both calls here leave small false, so the full-size icon type is used.
        /// </summary>
        private void SetIcon(GearItem item, RectTransform parent, ref QLItemIcon icon, bool small = false)
        {
            if (item == null || parent == null)
            {
                if (icon != null)
                {
                    icon.gameObject.Deactivate();
                }
                return;
            }

            if (icon == null)
            {
                // The new icon is written back through the ref, so the caller's field keeps it for
                // the next show.
                icon = GetItemIcon(parent, ref icon);
            }

            icon.gameObject.Activate();
            icon.transform.parent.gameObject.Activate();

            icon.Set(new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)parent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                IconType = small ? IconType.IconMini : IconType.Icon,
                OnItemSelected = l => { item.ShowPopup(); },
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            });
        }

        private QLItemIcon GetItemIcon(Transform parentforIcon, ref QLItemIcon itemIconBehaviour)
        {
            if (itemIconBehaviour != null)
            {
                itemIconBehaviour.gameObject.Activate();
                return itemIconBehaviour;
            }
            var icon = ResourceLoader.CreateIcon(parentforIcon);
            // The local transform is reset so the new icon sits at the parent's origin with no
            // rotation and unit scale.
            icon.transform.localPosition = Vector3.zero;
            icon.transform.localRotation = Quaternion.identity;
            icon.transform.localScale = Vector3.one;

            itemIconBehaviour = icon;
            return icon;
        }

        public void OnButtonPressed(int id)
        {
            // Ids at or above the number of configured buttons log a warning and do nothing.
            if (id >= _settings.Buttons.Length)
            {
                GLog.Warning("QLNotEnoughResourcePopup tries to trigger not existing button (button id: " + id + ").");
                return;
            }
            if (_settings.Buttons[id].OnClickGoToPlace == Place.Unknown)
            {
                GLog.Warning("QLNotEnoughResourcePopup tries to go to Unknown place (so: " + _settings.Buttons[id].name + ").");
                return;
            }

            var screen = GameMaster.Switcher.PlaceToScreen(_settings.Buttons[id].OnClickGoToPlace);
            // A locked screen shows the lock info and leaves the popup open. An unlocked one opens
            // the place and closes the popup.
            if (!GameMaster.World.FeaturesUnlock.ShouldShowScreen(screen))
            {
                GameMaster.World.FeaturesUnlock.ShowLockedInfo(screen);
            }
            else
            {
                GameMaster.Switcher.GoToPlace(_settings.Buttons[id].OnClickGoToPlace);
                CloseSelf();
            }

        }
    }
}
