/*
 * Shows a flag texture in a RawImage and turns the image on or off to match whether it has a
 * texture. The texture can come from a country name through the resource loader or from a given
 * texture, or it can be cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLFlagComponent : MonoBehaviour
    {
        [SerializeField] private RawImage _rawImage;

        private void Awake()
        {
            TryActivate();
        }

        public void Load(string countryName)
        {
            // A null or empty name changes nothing, so any earlier flag stays visible.
            if (String.IsNullOrEmpty(countryName))
            {
                return;
            }

            ResourceLoader.LoadFlag(countryName, _rawImage);
            TryActivate();
        }

        public void Load(Texture texture)
        {
            _rawImage.texture = texture;
            TryActivate();
        }

        public void Unload()
        {
            // Returning early when there is no texture skips a redundant reset.
            if (_rawImage.texture == null)
            {
                return;
            }

            _rawImage.texture = null;
            TryActivate();
        }

        private void TryActivate()
        {
            _rawImage.enabled = _rawImage.texture != null;
        }
    }
}
