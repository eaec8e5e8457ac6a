// Stands in for the engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage and
// the mesh helper. They keep colour, sprite, texture, material and fill as set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
    }

    /// <summary>Collects the vertices a graphic would draw; here it only counts them.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> _positions = new List<Vector3>();

        public int currentVertCount
        {
            get { return _positions.Count; }
        }

        public void Clear()
        {
            _positions.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>The base of every UI graphic on a rect transform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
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

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        /// <summary>The order in which graphics under a canvas would be drawn.</summary>
        public int depth
        {
            get
            {
                int order = 0;
                for (Transform t = transform; t != null; t = t.parent)
                    order += t.GetSiblingIndex();
                return order;
            }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            _verticesDirty = true;
        }

        public virtual void SetMaterialDirty()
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

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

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

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; }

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

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture
        {
            get { return _texture; }
        }

        /// <summary>Sizes the rect to the texture's size times the shown part of it.</summary>
        public override void SetNativeSize()
        {
            if (_texture == null || rectTransform == null)
                return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(_texture.width * uvRect.width, _texture.height * uvRect.height);
        }
    }
}
