/*
 * Rebuilds one child object per Spine slot of the hero skeleton. Each child tracks its slot
 * through a BoneFollower and a FollowSlotBehaviour. Every slot name is also registered as a
 * submesh separator, so the renderer splits its mesh at each slot. Any existing children are
 * destroyed first.
 */
using DragonBones;
using Tornelia.Questland.MVC;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Questland
{
	public class HeroGearContainerBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		public SkeletonRenderer HeroSkeletonRenderer;

		public void FillSubmeshSeparators()
		{
			if (HeroSkeletonRenderer == null)
			{
				return;
			}

			HeroSkeletonRenderer.submeshSeparators = new string[HeroSkeletonRenderer.skeleton.Slots.Count];
			// Unity's Destroy is deferred to the end of the frame, so the old children still exist
			// while the new ones are added.
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
			
			for (int slotIndex = 0; slotIndex < HeroSkeletonRenderer.submeshSeparators.Length; slotIndex++)
			{
				string slotName = HeroSkeletonRenderer.skeleton.Slots.Items[slotIndex].Data.Name;
				HeroSkeletonRenderer.submeshSeparators[slotIndex] = slotName;
				GameObject attachmentBone = new GameObject(slotName);
				attachmentBone.transform.parent = transform;
				attachmentBone.transform.localPosition = Vector3.zero;
				attachmentBone.transform.localRotation = Quaternion.identity;
				attachmentBone.transform.localScale = Vector3.one;

				var boneFollower = attachmentBone.AddComponent<BoneFollower>();
				boneFollower.SkeletonRenderer = HeroSkeletonRenderer;

				FollowSlotBehaviour followSlotBehaviour = attachmentBone.AddComponent<FollowSlotBehaviour>();
				followSlotBehaviour.SlotName = slotName;
				followSlotBehaviour.SkeletonRenderer = HeroSkeletonRenderer;
				// Draw orders step by 10: slot 0 gets 10, slot 1 gets 20, and so on.
				followSlotBehaviour.DrawOrder = (slotIndex + 1)*10;//for future purposes if someone wants to use it
				followSlotBehaviour.Setup(); //otherwise old drawOrder would be used
			}
		}
	}
}
