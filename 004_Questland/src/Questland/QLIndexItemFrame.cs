/*
 * Frames an item icon with a points label and one of three background images: active, inactive, or
 * inactive without emblem. Sprites and text colors come from ItemsIndex.FrameSettings, resolved
 * through Di on each call. The frame switches between item and orb sprite sets and starts in item
 * mode from Awake.
 */
using System;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[Serializable]
	public class QLIndexItemFrameSpritesSet
	{
		public Sprite Active;
		public Sprite Inactive;
		public Sprite InactiveNoEmblem;
	}

	public class QLIndexItemFrame : ExtendedMonoBehaviour
	{
		[SerializeField]
		private Transform _itemIconParent;

		[SerializeField]
		private TextMeshProUGUI _pointsText;

		[SerializeField]
		private Image _imageActive;

		[SerializeField]
		private Image _imageInactive;

		[SerializeField]
		private Image _imageInactiveNoEmblem;

		/// <summary>
		/// Starts false, so the SetToItemsMode call in Awake applies the item sprites; the mode
		/// methods return early when already in the requested mode.
		/// </summary>
		private bool _isInItemsMode;

		public QLItemIcon ItemIcon { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			SetToItemsMode();
		}

		public void SetIcon(QLItemIcon icon)
		{
			ItemIcon = icon;
			// Reparenting with worldPositionStays false keeps local values, then the icon is
			// centred in the parent.
			ItemIcon.gameObject.transform.SetParent(_itemIconParent, false);
			ItemIcon.gameObject.transform.localPosition = Vector3.zero;
		}

		public void SetPoints(int points)
		{
			_pointsText.text = points.ToString();
		}

		/// <summary>
		/// Exactly one image is shown: active, or, when inactive, the no-emblem image only if
		/// requested.
		/// </summary>
		public void SetActive(bool active, bool useNoEmblemVersion = false)
		{
			_imageActive.gameObject.SetActive(active);
			_imageInactive.gameObject.SetActive(!active && !useNoEmblemVersion);
			_imageInactiveNoEmblem.gameObject.SetActive(!active && useNoEmblemVersion);

			var index         = Di.Resolve<ItemsIndex>();
			var frameSettings = index.FrameSettings;
			_pointsText.color = active ? frameSettings.ActiveTextColor : frameSettings.InactiveTextColor;
		}

		public void SetToItemsMode()
		{
			if (_isInItemsMode)
			{
				return;
			}

			var index = Di.Resolve<ItemsIndex>();
			SetSpritesSet(index.FrameSettings.ItemsSprites);

			_isInItemsMode = true;
		}

		public void SetToOrbsMode()
		{
			if (!_isInItemsMode)
			{
				return;
			}

			var index = Di.Resolve<ItemsIndex>();
			SetSpritesSet(index.FrameSettings.OrbsSprites);

			_isInItemsMode = false;
		}

		private void SetSpritesSet(QLIndexItemFrameSpritesSet targetSet)
		{
			_imageActive.sprite          = targetSet.Active;
			_imageInactive.sprite        = targetSet.Inactive;
			_imageInactiveNoEmblem.sprite = targetSet.InactiveNoEmblem;
		}
	}
}
