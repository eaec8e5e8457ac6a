/*
 * Tints the Spine skeleton's slots with the hero skin color whenever a HeroSkinColorChanged game
 * event arrives.
 */
using System.Linq;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Questland
{
	[RequireComponent(typeof(SkeletonRenderer))]
	public class HeroSkinBehaviour : ExtendedMonoBehaviour
	{
	
		private SkeletonRenderer _skeletonRenderer;
		private Color _skinColor;
		[SerializeField]
		private string[] _slotsNotToColor;

		protected override void Awake()
		{
			_skeletonRenderer = GetComponent<SkeletonRenderer>();

			ListenToEvents(GameEventType.HeroSkinColorChanged);

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroSkinColorChanged:
					var newColor = (Color)gameEvent.Parameter;
					SetSkinColor(newColor);
					break;
			}

			base.OnGameEvent(gameEvent);
		}
	
		/// <summary>
		/// Slots named in _slotsNotToColor keep their color. Slots whose setup attachment name
		/// contains "placeholder" become fully transparent black. Every other slot takes the skin
		/// color, including its alpha.
		/// </summary>
		private void SetSkinColor(Color color)
		{
			_skinColor = color;
			
			foreach (var slot in _skeletonRenderer.skeleton.Slots)
			{
				if (_slotsNotToColor.Contains(slot.Data.Name))
					continue;

				if (!string.IsNullOrEmpty(slot.Data.AttachmentName) && slot.Data.AttachmentName.Contains("placeholder"))
				{
					slot.R = 0;
					slot.G = 0;
					slot.B = 0;
					slot.A = 0;
				}
				else
				{
					slot.R = _skinColor.r;
					slot.G = _skinColor.g;
					slot.B = _skinColor.b;
					slot.A = _skinColor.a;
				}
			}
		}
	}
}
