/*
 * Shows one item in a chest-opening slot: its potential text and a child icon. Set checks the
 * config and its item, hides the slot and logs a warning when either is missing, and otherwise
 * stores the config and builds or reuses the icon. When the config has an OnIconLoaded callback,
 * it is called once the icon's final image has loaded. Reset clears the icon and drops the config,
 * so a load that finishes later finds no callback and only logs.
 */
using UnityEngine;

namespace Questland
{
    public class QLChestOpeningSlot : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI _textPotential;

        private QLItemIcon _icon;
        private Config _config;

        public void Set(Config config)
        {
            if (config == null)
            {
                gameObject.SetActive(false);
                Log.Message(MessageType.Warning, "Config is equal null. {0}", gameObject.name);
                return;
            }

            if (config.Item == null)
            {
                gameObject.SetActive(false);
                Log.Message(MessageType.Warning, "Item in config is equal null. {0}", gameObject.name);
                return;
            }

            _config = config;

            SetPotential();
            SetIcon();
        }

        private void SetPotential()
        {
            _textPotential.text = Lexicon.GetByTextTag("I_POTENTIAL") + ": " + _config.Item.Potential;
        }

        private void SetIcon()
        {
            if (_icon == null)
            {
                _icon = ResourceLoader.CreateIcon(transform);
            }

            // Orbs use the orb icon type at size 113, and other items the default type at 120.
            var iconConfig = new QLItemIcon.Config()
            {
                Item = _config.Item,
                IconType = _config.Item.IsOrb ? IconType.Orb : IconType.Default,
                IconSize = _config.Item.IsOrb ? 113 : 120,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                                   QLItemIcon.RemovableElement.Amount |
                                   QLItemIcon.RemovableElement.Level
            };

            if (_config.OnIconLoaded != null)
            {
                // The handler reads _config when it runs, not when it is assigned, so it calls
                // whichever config is current at that time.
                _icon.OnFinalIconLoaded = (image) =>
                                          {
                                              if (_config == null || _config.OnIconLoaded == null)
                                              {
                                                  GLog.Info("_config.OnIconLoaded is null");

                                                  return;
                                              }

                                              _config.OnIconLoaded();
                                          };
            }

            _icon.Set(iconConfig);
            _icon.FixSize(true);
        }

        /// <summary>
        /// Clears the icon and drops the config; the slot stays active.
        /// </summary>
        public void Reset()
        {
            if (_icon != null)
            {
                _icon.Clear();
            }

            _config = null;
        }

        public class Config
        {
            public GearItem Item;
            public System.Action OnIconLoaded;
        }
    }
}
