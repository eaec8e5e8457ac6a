// Stand-in for the engine's rendering components and helpers (UnityEngine.Renderer, SpriteRenderer,
// MeshRenderer, SkinnedMeshRenderer, MeshFilter, ParticleSystem, Camera, Canvas, CanvasGroup,
// CanvasRenderer, RenderSettings, Graphics, GL, GUI): they keep what is set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        bool instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        // The renderer's own copy of its material, made on first use as the engine does.
        public Material material
        {
            get
            {
                if (materials.Length == 0 || materials[0] == null) return null;
                if (!instanced)
                {
                    materials[0] = new Material(materials[0]);
                    instanced = true;
                }
                return materials[0];
            }
            set { materials = new[] { value }; instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.CopyFrom(properties);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        MainModule mainModule;

        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public MainModule main
        {
            get
            {
                if (mainModule == null) mainModule = new MainModule();
                return mainModule;
            }
        }

        // Held by the system, so settings made through it stay (the engine's module is a view
        // on the system too).
        public sealed class MainModule
        {
            public float duration { get; set; } = 5f;
            public MinMaxGradient startColor { get; set; } = new MinMaxGradient(Color.white);
        }

        public struct MinMaxGradient
        {
            internal Color m_Color;

            internal MinMaxGradient(Color color)
            {
                m_Color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        IEnumerable<ParticleSystem> WithChildren(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in WithChildren(withChildren)) p.isPlaying = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in WithChildren(withChildren)) p.isPlaying = false;
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem p in WithChildren(withChildren)) p.time = 0f;
        }

        public void Simulate(float t)
        {
            foreach (ParticleSystem p in WithChildren(true)) p.time = t;
        }
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        Shader replacement;

        public Camera()
        {
            cameras.Add(this);
        }

        internal override void DestroyInternal()
        {
            base.DestroyInternal();
            cameras.Remove(this);
        }

        static IEnumerable<Camera> Live
        {
            get { return cameras.Where(c => !c.destroyed && c.gameObject != null && c.isActiveAndEnabled); }
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get { return Live.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static int allCamerasCount
        {
            get { return Live.Count(); }
        }

        public static int GetAllCameras(Camera[] cams)
        {
            int n = 0;
            foreach (Camera c in Live)
            {
                if (n >= cams.Length) break;
                cams[n++] = c;
            }
            return n;
        }

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            // The replacement tag is ignored here. The engine uses it to choose which subshaders
            // of the replacement shader draw each object.
            replacement = shader;
        }

        public void ResetReplacementShader()
        {
            replacement = null;
        }

        float Aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        // Orthographic-style projection: the view spans orthographicSize (or the field of view at
        // the point's distance) vertically around the camera.
        float HalfHeightAt(float distance)
        {
            if (orthographic) return orthographicSize;
            return Math.Abs(distance) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float hh = HalfHeightAt(local.z);
            if (hh == 0f) hh = 1f;
            float x = (local.x / (hh * Aspect) + 1f) * 0.5f * pixelWidth;
            float y = (local.y / hh + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z);
            float lx = (position.x / pixelWidth * 2f - 1f) * hh * Aspect;
            float ly = (position.y / pixelHeight * 2f - 1f) * hh;
            return transform.TransformPoint(new Vector3(lx, ly, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, orthographic ? 0f : 1f));
            Vector3 dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(orthographic ? origin : transform.position, dir);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }

        public static void ForceUpdateCanvases()
        {
            // nothing is laid out for drawing here
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        Mesh mesh;
        Material material;
        Texture texture;

        public void Clear()
        {
            mesh = null;
            material = null;
            texture = null;
        }

        public void SetMesh(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            this.material = material;
            this.texture = texture;
        }

        public void SetAlpha(float alpha)
        {
            alphaValue = alpha;
        }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public class Graphics
    {
        // Copies a texture into a render target through a material: nothing is drawn here.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        /// <summary>
        /// The destination keeps its contents here. The engine copies the source into it, or onto
        /// the screen when the destination is null.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public sealed class GL
    {
        /// <summary>
        /// Nothing is cleared here. The engine clears the depth and/or colour of the active render
        /// target, as the two flags ask.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Nothing is drawn here. The engine draws the image into the given rectangle during an
        /// OnGUI repaint.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }
    }
}

namespace UnityEngine
{
    // Merges static meshes for drawing: nothing is drawn here, so nothing changes.
    public sealed class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }

    public static class ScreenCapture
    {
        // Writes the screen as a PNG file; nothing is drawn here, so the picture is blank.
        public static void CaptureScreenshot(string filename)
        {
            // A relative name is always joined to persistentDataPath here. On desktop platforms
            // the engine resolves it against the project or working folder, and it does so on
            // mobile only.
            string path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            // The file is written at once here. The engine captures the frame and writes the file
            // only at the end of the current frame.
            System.IO.File.WriteAllBytes(path, Png.Encode(Screen.width, Screen.height, null));
        }
    }
}
