/*
 * A RawImage subclass that can draw a Spine SkeletonAnimation inside the UI. When no texture is
 * set and a mesh filter, a renderer and a material are assigned, it copies the mesh and material
 * into the CanvasRenderer. It also pushes the MeshRenderer's own sorting order far back. Spine
 * animation events drive updates: the graphic is disabled when an animation starts and refreshed
 * and re-enabled when one completes. It also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(SkeletonAnimation))]
	public class QLNPCImage : RawImage
	{
		[SerializeField] private MeshFilter _meshFilter;
		[SerializeField] private MeshRenderer _meshRenderer;

		private SkeletonAnimation _skeletonAnimation;

		/// <summary>
		/// The component is looked up lazily and cached, so Awake and OnDestroy both find it
		/// without an extra setup step.
		/// </summary>
		private SkeletonAnimation SkeletonAnimation
		{
			get
			{
				if (_skeletonAnimation == null)
				{
					_skeletonAnimation = GetComponent<SkeletonAnimation>();
				}

				return _skeletonAnimation;
			}
		}

		private const int HIDE_SORTING_ORDER = -9999;

		// ------------------------------------------------
		// -------- Monobehaviours Methods ----------------
		// ------------------------------------------------

		protected override void Awake()
		{
			base.Awake();

			if (SkeletonAnimation == null)
			{
				return;
			}

			SkeletonAnimation.state.Start += OnAnimationStart;
			SkeletonAnimation.state.Complete += OnAnimationComplete;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (SkeletonAnimation == null)
			{
				return;
			}

			SkeletonAnimation.state.Start -= OnAnimationStart;
			SkeletonAnimation.state.Complete -= OnAnimationComplete;
		}

		// ------------------------------------------------
		// -------- Spine Methods -------------------------
		// ------------------------------------------------

		private void OnAnimationStart(Spine.AnimationState state, int trackIndex)
		{
			if (!HasMesh())
			{
				return;
			}

			// The graphic is disabled only in mesh mode.
			enabled = false;
		}

		private void OnAnimationComplete(Spine.AnimationState animationState, int trackIndex, int loopCount)
		{
			UpdateComponent();
			enabled = true;
		}

		// ------------------------------------------------
		// -------- Core Methods --------------------------
		// ------------------------------------------------

		private void UpdateComponent()
		{
			// The object is deactivated while the mesh and material are replaced and then
			// reactivated, so Unity runs OnDisable and OnEnable around the change.
			gameObject.ChangeActive(false);
			UpdateMesh();
			UpdateMaterial();
			gameObject.ChangeActive(true);
		}

		private bool HasMesh()
		{
			// Mesh mode needs an empty texture; assigning a texture returns the component to plain
			// RawImage drawing.
			return texture == null && _meshFilter != null &&
			_meshRenderer != null && _meshRenderer.sharedMaterial != null;
		}

		private void UpdateMesh()
		{
			if (!HasMesh())
			{
				UpdateGeometry();
				return;
			}

			canvasRenderer.Clear();
			canvasRenderer.SetMesh(_meshFilter.sharedMesh);

			// Setting the MeshRenderer's sorting order to -9999 moves its own drawing behind
			// others, while the canvas draws the copied mesh.
			_meshRenderer.sortingOrder = HIDE_SORTING_ORDER;
		}

		protected override void UpdateMaterial()
		{
			if (!HasMesh())
			{
				base.UpdateMaterial();
				return;
			}

			// The mesh is refreshed before the material is set. UpdateComponent therefore sets the
			// mesh twice in mesh mode.
			UpdateMesh();
			// The material's main texture becomes the canvas texture.
			canvasRenderer.SetMaterial(_meshRenderer.sharedMaterial, _meshRenderer.sharedMaterial.mainTexture);
		}
	}
}
