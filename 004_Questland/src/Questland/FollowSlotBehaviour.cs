namespace Questland
{
	using System.Collections.Generic;
	using UnityEngine;
#if UNITY_EDITOR
	using UnityEditor;
#endif
	using Spine;
	using Spine.Unity;

	[RequireComponent(typeof(BoneFollower))]
	[ExecuteInEditMode]
	public class FollowSlotBehaviour : MonoBehaviour
	{
		public string SlotName;
		public SkeletonRenderer SkeletonRenderer;
		public int DrawOrder = 0;

		private Skeleton _skeleton;
		private string _boneName;
		private Vector3 _positionOffset;
		private Vector3 _rotationOffset;
		private Vector3 _originalLocalPosition = Vector3.zero;
		private Vector3 _originalLocalRotation = Vector3.zero;

		private readonly Dictionary<string, int> SlotDrawOrder = new Dictionary<string, int>();
		private bool _drawOrdersUpdated;

		public void Setup()
		{
			if (string.IsNullOrEmpty(SlotName) || SkeletonRenderer == null)
				return;

			_skeleton = this.SkeletonRenderer.skeleton;
			if (_skeleton == null || string.IsNullOrEmpty(SlotName))
			{
				return;
			}

			var slotIndex = _skeleton.FindSlotIndex(SlotName);
			var skin = _skeleton.Data.DefaultSkin;
			var regionAttachments = new List<Attachment>();

			var slot = _skeleton.FindSlot(SlotName);
			_boneName = slot.Bone.Data.Name;

			skin.FindAttachmentsForSlot(slotIndex, regionAttachments);

			for (var i = 0; i < regionAttachments.Count; i++)
			{
				if (regionAttachments[i] is RegionAttachment)
				{
					var region = (RegionAttachment)regionAttachments[i];
					_positionOffset = new Vector3(region.X, region.Y, 0);
					_rotationOffset = new Vector3(0, 0, region.Rotation);
					break;
				}
			}

			SetupItem();

			var boneFollower = GetComponent<BoneFollower>();
			boneFollower.boneName = _boneName;
		}

		public void SetupItem()
		{
			foreach (Transform itemTransform in transform)
			{
				SetupItemTransform(itemTransform);
			}
		}

		public void StoreOriginalTransformValues(Transform itemTransform)
		{
			_originalLocalPosition = itemTransform.localPosition;
			_originalLocalRotation = itemTransform.localEulerAngles;
		}

		public void SetupItemTransform(Transform itemTransform)
		{
			itemTransform.localPosition = _originalLocalPosition != Vector3.zero ? _originalLocalPosition : _positionOffset;
			itemTransform.localEulerAngles = _originalLocalRotation != Vector3.zero ? _originalLocalRotation : _rotationOffset;

			var spriteRenderer = itemTransform.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				spriteRenderer.sortingOrder = DrawOrder;
			}
		}

		protected void OnEnable()
		{
			Setup();
		}

		protected void Update()
		{
			if (_skeleton == null || string.IsNullOrEmpty(SlotName))
			{
				return;
			}

			if (!_drawOrdersUpdated)
			{
				UpdateDrawOrders(this._skeleton);
			}

			if (!SlotDrawOrder.ContainsKey(SlotName))
			{
				return;
			}

			var newDrawOrder = SlotDrawOrder[SlotName];
			if (DrawOrder == newDrawOrder || transform.childCount == 0)
			{
				return;
			}

			DrawOrder = newDrawOrder;

			foreach (Transform itemTransform in transform)
			{
				var itemSpriteRenderer = itemTransform.GetComponent<SpriteRenderer>();
				if (itemSpriteRenderer != null)
				{
					itemSpriteRenderer.sortingOrder = DrawOrder;
				}
			}
		}

		protected void LateUpdate()
		{
			//reset so that draw orders are recomputed next frame
			_drawOrdersUpdated = false;
		}

		private void UpdateDrawOrders(Skeleton skeleton)
		{
			_drawOrdersUpdated = true;
			var attachments = 0;
			for (var i = 0; i < skeleton.Slots.Count; i++)
			{
				SlotDrawOrder[skeleton.Slots.Items[i].Data.Name] = (attachments + 1) * 10;
				if (skeleton.Slots.Items[i].Attachment != null)
				{
					attachments++;
				}
			}
		}
	}
}
