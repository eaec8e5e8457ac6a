/*
 * Keeps fallback sprites across scene loads and exposes them through the static Instance. The
 * quality-based getters map an item quality to a slot in the matching sprite array through
 * GetSpriteForQuality, while the other getters return single serialized sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class DefaultIconsBehaviour : MonoBehaviour
    {
        [SerializeField] private Sprite[] _defaultGearItems;
        [SerializeField] private Sprite[] _defaultParts;
        [SerializeField] private Sprite[] _defaultOrbs;
        [SerializeField] private Sprite[] _defaultUsables;
        [SerializeField] private Sprite[] _defaultOrbPreview;
        [SerializeField] private Sprite _defaultBarberShopIcon;
        [SerializeField] private Sprite _defaultSpinIcon;
        [SerializeField] private Sprite _defaultTransparent;
        [SerializeField] private Sprite _defaultGuildBannerIcon;


        public readonly List<Object> PreloadedObjects = new List<Object>();
        /// <summary>
        /// Points at the most recently woken instance and is null after that instance is destroyed,
        /// so callers must check it before use.
        /// </summary>
        public static DefaultIconsBehaviour Instance;

        protected void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        protected void OnDestroy()
        {
            Instance = null;
        }

        private Sprite GetSpriteForQuality(Sprite[] sprites, GearItem.ItemQuality quality)
        {
            if (sprites == null)
            {
                // A missing array returns null without a log entry.
                return null;
            }
            // Qualities are one-based in the arrays: a quality whose int value is 1 reads element
            // 0, and 3 reads element 2. A value of 0, a negative value, or one past the array end
            // logs and returns null.
            int index = ((int)quality) - 1;
            if (index < 0 || index >= sprites.Length)
            {
                // Unknown qualities log as warnings in the editor and as info in builds.
                Log.Message(Application.isEditor ? MessageType.Warning : MessageType.Info,
                    "unknown quality for default sprite: ", quality);

                return null;
            }

            return sprites[index];
        }

        public Sprite GetDefaultGearIcon(GearItem.ItemQuality quality)
        {
            return GetSpriteForQuality(_defaultGearItems, quality);
        }

        public Sprite GetDefaultPart(GearItem.ItemQuality quality)
        {
            return GetSpriteForQuality(_defaultParts, quality);
        }

        public Sprite GetDefaultOrb(GearItem.ItemQuality quality)
        {
            return GetSpriteForQuality(_defaultOrbs, quality);
        }

        public Sprite GetTransparent()
        {
            return _defaultTransparent;
        }

        public Sprite GetDefaultPreview(GearItem.EquipSlot slot, GearItem.ItemQuality quality)
        {
            // Only the Glyphs slot has preview sprites; any other slot returns null without
            // logging.
            switch (slot)
            {
                case GearItem.EquipSlot.Glyphs:
                    return GetSpriteForQuality(_defaultOrbPreview, quality);
            }

            return null;
        }

        public Sprite GetDefaultSpinIcon()
        {
            return _defaultSpinIcon;
        }

        public Sprite GetDefaultUsable(GearItem.ItemQuality quality)
        {
            return GetSpriteForQuality(_defaultUsables, quality);
        }

        public Sprite GetDefaultBarbershop()
        {
            return _defaultBarberShopIcon;
        }

        public Sprite GetDefaultGuildBannerIcon()
        {
            return _defaultGuildBannerIcon;
        }
    }
}
