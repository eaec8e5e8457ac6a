/*
 * Shows a tooltip for a passive effect or a battle bonus, placed just above the touch point. Show
 * applies the Config before the base popup opens. Setup checks the Config, fills the icon, name
 * and description, then places the tooltip: it moves the touch point up by an offset, keeps the
 * rect fully on screen, and converts that screen point into the parent's local space. Update
 * closes the tooltip as soon as no touch is held.
 */
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLPassiveToolTipPopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public Sprite Icon;
			public IPassiveEffectModel Passive;
			public PassiveEffectType BattleBonusType;
			public Vector2 TouchScreenPosition;
		}

		[SerializeField]
		private Image _toolTipIcon;

		[SerializeField]
		private TextMeshProUGUI _name;

		[SerializeField]
		private TextMeshProUGUI _description;

		[SerializeField]
		private int _touchOffset = 40;

		public override TweenBase Show(object parameter)
		{
			// Setup runs before base.Show, so content and position are already set when the popup
			// appears.
			Setup(parameter as Config);
			return base.Show(parameter);
		}

		private void SetupContent(Config config)
		{
			_toolTipIcon.sprite = config.Icon;
			// A passive model takes priority; the battle bonus type is used only when no passive
			// is given.
			if (config.Passive != null)
			{
				string name = config.Passive.Stats.Name;
				_name.text = (string.IsNullOrEmpty(name) ? string.Empty : name);
				string description = config.Passive.Stats.Description;
				_description.text = (string.IsNullOrEmpty(description) ? string.Empty : description);
			}
			else
			{
				_name.text = GameMaster.World.BattleBonusDescriptions.GetName(config.BattleBonusType) ?? string.Empty;
				_description.text = GameMaster.World.BattleBonusDescriptions.GetDescription(config.BattleBonusType) ?? string.Empty;
			}
		}

		private void Setup(Config config)
		{
			// If the config is unusable, closing is queued one frame later, and base.Show still
			// runs on this frame.
			if (config == null || config.Icon == null || (config.Passive == null && config.BattleBonusType == PassiveEffectType.Invalid))
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
				return;
			}
			SetupContent(config);
			RectTransform rectTransform = GetComponent<RectTransform>();
			Canvas parentCanvas = base.transform.parent.GetComponent<Canvas>();
			// Without a Canvas on the parent, canvas units are treated as screen pixels.
			float scaleFactor = ((parentCanvas != null) ? parentCanvas.scaleFactor : 1f);
			// The offset is in canvas units and is scaled to pixels, so 40 with scaleFactor 2 puts
			// the tooltip 80 pixels above the touch.
			Vector2 screenPoint = new Vector2(config.TouchScreenPosition.x, config.TouchScreenPosition.y + (float)_touchOffset * scaleFactor);
			// Half the tooltip size in screen pixels is used as the margin. Example: width 300,
			// scaleFactor 2 and localScale 1 give halfWidth 300, so a touch at x = 100 is moved to
			// x = 300.
			float halfWidth = rectTransform.rect.width * 0.5f * scaleFactor * rectTransform.localScale.x;
			if (screenPoint.x < halfWidth)
			{
				screenPoint = new Vector2(halfWidth, screenPoint.y);
			}
			float maxX = (float)Screen.width - halfWidth;
			if (screenPoint.x > maxX)
			{
				screenPoint = new Vector2(maxX, screenPoint.y);
			}
			float halfHeight = rectTransform.rect.height * 0.5f * scaleFactor * rectTransform.localScale.y;
			if (screenPoint.y < halfHeight)
			{
				screenPoint = new Vector2(screenPoint.x, halfHeight);
			}
			float maxY = (float)Screen.height - halfHeight;
			if (screenPoint.y > maxY)
			{
				screenPoint = new Vector2(screenPoint.x, maxY);
			}
			RectTransform parentRect = base.transform.parent.GetComponent<RectTransform>();
			Vector2 localPoint;
			// The clamped screen point is turned into a position in the parent rect, using the
			// main camera.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPoint, Camera.main, out localPoint);
			rectTransform.localPosition = localPoint;
		}

		private void Update()
		{
			// The tooltip stays open only while a touch is held and closes once it is released.
			if (!GestureRecognizer.IsAnyTouch())
			{
				CloseSelf();
			}
		}
	}
}
