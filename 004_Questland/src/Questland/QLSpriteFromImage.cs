/*
 * Replaces a UI Image with a SpriteRenderer child that shows the same sprite, color, enabled state
 * and sorting order, then disables the Image. Start does this for its own object, and the static
 * method can do the same for any RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
public class QLSpriteFromImage : MonoBehaviour {
    private static readonly LayerMask UILayerMask;
    private SpriteRenderer _spriteRenderer;

    static QLSpriteFromImage() {
        // NameToLayer returns a layer index, which is stored here and later assigned as the new
        // object's layer.
        UILayerMask = LayerMask.NameToLayer("UI");
    }

    protected void Start() {
        if ( _spriteRenderer != null ) {
            return;
        }
        var rectTrans = ( RectTransform )GetComponent( typeof( RectTransform ) );
        _spriteRenderer = AddScaledUISpriteRenderer(rectTrans);
    }

    public static SpriteRenderer AddScaledUISpriteRenderer(RectTransform rectTrans) {
        var width  = rectTrans.rect.width;
        var height = rectTrans.rect.height;
        var image = (Image)rectTrans.GetComponent(typeof(Image));
        // Without an Image, nothing is created.
        if ( image == null ) {
            return null;
        }

        var imageWidth = image.sprite.bounds.size.x;
        var imageHeight = image.sprite.bounds.size.y;

        // Scales the sprite's world-unit bounds to the rect size. Example: a 200x100 rect with
        // sprite bounds of 2x1 gives a scale of 100 on both axes.
        float scaleFactorW = width / imageWidth ;
        float scaleFactorH = height / imageHeight;


        var parentObj = new GameObject() {
            layer = UILayerMask
        };

        parentObj.transform.localScale = new Vector3(scaleFactorW,scaleFactorH,1);

        var rt = ( RectTransform )parentObj.AddComponent( typeof( RectTransform ) );
        if ( rt == null ) {
            return null;
        }
        // Passing false keeps the local values instead of adjusting them to preserve the world
        // transform.
        rt.SetParent( rectTrans , false );

        var spriteRenderer = ( SpriteRenderer )parentObj.AddComponent( typeof( SpriteRenderer ) );
        if ( spriteRenderer == null ) {
            return null;
        }

        spriteRenderer.sprite       = image.sprite;
        spriteRenderer.color        = image.color;
        spriteRenderer.enabled      = image.enabled;
        spriteRenderer.sortingOrder = image.depth;

        image.enabled = false;
        return spriteRenderer;
    }
}
}
