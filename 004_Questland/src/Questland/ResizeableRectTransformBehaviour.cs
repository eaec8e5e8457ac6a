/*
 * Stretches a centre-anchored RectTransform horizontally to the root canvas width each time it is
 * enabled, in the editor as well. It does this by setting the left and right offsets to minus and
 * plus half that width. Vertical offsets are left untouched.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    [ExecuteInEditMode]
    public class ResizeableRectTransformBehaviour : MonoBehaviour
    {
        protected const int FALLBACK_WIDTH = 640;

        private RectTransform _myRectTransform;

        protected RectTransform MyRectTransform
        {
            get { return _myRectTransform ?? (_myRectTransform = GetComponent(typeof (RectTransform)) as RectTransform); }
        }

        protected RectTransform CanvasRootRect
        {
            get { return CanvasRootBehaviour.RectTransform; }
        }

        void OnEnable()
        {
            SetLayout();
        }

        protected virtual void SetLayout()
        {
            // Without a canvas root the width falls back to 640, giving offsets of -320 and 320.
            var canvasScreenWidth = CanvasRootRect != null ? CanvasRootRect.rect.width : FALLBACK_WIDTH;
            var myRectTrans = MyRectTransform;
            if (myRectTrans == null)
            {
                return;
            }
            
            // Offsets of ±half the width only span the canvas when both x anchors sit at the
            // centre, so any other anchoring is left alone and a warning is logged. 0.01 is the
            // AlmostEquals tolerance.
            if (myRectTrans.anchorMin.x.AlmostEquals(0.5f, 0.01f)
              && myRectTrans.anchorMax.x.AlmostEquals(0.5f, 0.01f))
            {
                var myMax = myRectTrans.offsetMax;
                var myMin = myRectTrans.offsetMin;

                var width = canvasScreenWidth/2;
                var negW = -width;

                //reset all sizes
                myMax.x = width;
                myMin.x = negW;

                myRectTrans.offsetMax = myMax;
                myRectTrans.offsetMin = myMin;

            }
            else
            {
                GLog.Warning("Screen with that component have to got x anchor set to the middle");
            }
        }
    }
}
