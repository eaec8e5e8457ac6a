// Stands in for the engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage and
// the mesh helper. They keep colour, sprite, texture, material and fill as set; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        PreRender = 3
    }

    /// <summary>Collects the vertices a graphic would draw; nothing is drawn, so it holds none.</summary>
    public class VertexHelper : IDisposable
    {
        public void Clear() { }

        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>The base of every UI graphic on a rect transform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;
        private Material _material;
        private RectTransform _rectTransform;
        private CanvasRenderer _canvasRenderer;

        public virtual Color color
        {
            get { return _color; }
            set
            {
                if (_color == value)
                    return;
                _color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material
        {
            get { return _material; }
            set
            {
                if (_material == value)
                    return;
                _material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>The texture drawn; plain graphics draw none.</summary>
        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return _rectTransform ?? (_rectTransform = transform as RectTransform); }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (_canvasRenderer == null)
                {
                    _canvasRenderer = GetComponent<CanvasRenderer>();
                    if (_canvasRenderer == null)
                        _canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return _canvasRenderer;
            }
        }

        /// <summary>The order in which the graphics under the same root are drawn: their place in a
        /// walk of the hierarchy, parents before children.</summary>
        public int depth
        {
            get
            {
                int order = 0;
                return Find(transform.root, ref order) ? order : -1;
            }
        }

        private bool Find(Transform node, ref int order)
        {
            Graphic graphic = node.GetComponent<Graphic>();
            if (graphic == this)
                return true;
            if (graphic != null && graphic.isActiveAndEnabled)
                order++;
            for (int i = 0; i < node.childCount; i++)
            {
                if (Find(node.GetChild(i), ref order))
                    return true;
            }
            return false;
        }

        private protected void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        private protected void SetVerticesDirty()
        {
            _verticesDirty = true;
        }

        private protected void SetMaterialDirty()
        {
            _materialDirty = true;
        }

        private bool _verticesDirty = true;
        private bool _materialDirty = true;

        public virtual void SetNativeSize() { }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender)
                return;
            if (_verticesDirty)
            {
                UpdateGeometry();
                _verticesDirty = false;
            }
            if (_materialDirty)
            {
                UpdateMaterial();
                _materialDirty = false;
            }
        }

        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
                OnPopulateMesh(vh);
        }

        protected virtual void UpdateMaterial() { }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private Sprite _sprite;
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set
            {
                if (_sprite == value)
                    return;
                _sprite = value;
                SetAllDirty();
            }
        }

        public int fillOrigin { get; set; }

        /// <summary>Kept between 0 and 1, as the engine does.</summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (_fillAmount == clamped)
                    return;
                _fillAmount = clamped;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect { get; set; }

        /// <summary>Sizes the rect to the sprite's size; sprites here carry no size, so it stays.</summary>
        public override void SetNativeSize() { }

        /// <summary>The sprite's width for layouts; sprites here are blank and take no room.</summary>
        public float preferredWidth
        {
            get { return 0f; }
        }

        public float preferredHeight
        {
            get { return 0f; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture _texture;

        public Texture texture
        {
            get { return _texture; }
            set
            {
                if (_texture == value)
                    return;
                _texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return _texture; }
        }

        /// <summary>Sizes the rect to the texture's size in pixels.</summary>
        public override void SetNativeSize()
        {
            if (_texture == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(_texture.width, _texture.height);
        }
    }
}
