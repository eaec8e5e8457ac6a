/*
 * Each frame, fills the image according to how far the tracked rect transform nearest world x zero
 * sits from that point, and flips the fill origin by its side. The clone is optional; without one,
 * only spyOn is measured.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLDotHelper : MonoBehaviour
    {
        public RectTransform spyOn      { get; set; }
        public RectTransform spyOnClone { get; set; }

        [SerializeField] private Image bgImage;
        [SerializeField] private Image image;
        public NewsTop         spyOnTop { get; set; }
        public float           SingleComponentWidth { get; set; }

        private void Update()
        {
            var closeToCenter = CloserToCenter();

            if (closeToCenter.position.x < 0.0f)
            {
                image.fillOrigin = 1;
            }
            else
            {
                image.fillOrigin = 0;
            }

            // Fill falls off linearly over five world units from x zero. For example, x = 2 gives
            // 1 - 0.4 = 0.6. At |x| of 5 or more the value is zero or negative, which
            // Image.fillAmount clamps to 0.
            image.fillAmount = 1.0f - Mathf.Abs(closeToCenter.position.x / 5.0f);
            
            // Only spyOn's change flag is reset here, never the clone's.
            spyOn.hasChanged = false;
        }

        private RectTransform CloserToCenter()
        {
            if (spyOnClone == null)
            {
                return spyOn;
            }
            
            // The comparison is strict, so equal distances pick the clone.
            if (Mathf.Abs(spyOn.position.x) < Mathf.Abs(spyOnClone.position.x))
            {
                return spyOn;
            }

            return spyOnClone;
        }
    }
}
