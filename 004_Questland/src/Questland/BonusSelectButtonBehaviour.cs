/*
 * Fills one bonus button from a passive effect. It shows the cost and builds a multi-line
 * description from the effect name, its formatted value and its duration. When the warrior cannot
 * use the bonus, it greys out the button, cost, text, tinted images and icon shadow. Setup is the
 * single entry point, and it stores the index so the caller can tell which bonus the button stands
 * for.
 */
using System.Text;
using Tornelia.Stone.Extensions;
using Tornelia.Questland.MVC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class BonusSelectButtonBehaviour : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _cost;
		[SerializeField]
		private Button _button;
		[SerializeField]
		private Image _icon;
		[SerializeField]
		private Image _shadow;
		[SerializeField]
		private Color _costActive;
		[SerializeField]
		private Color _costInactive;
		[SerializeField]
		private Color _iconInactiveColor;
		[SerializeField]
		private Image[] _changeColor;

		public int BonusIndex { get; private set; }

		public void Setup(IWarriorModel warrior, IPassiveEffectModel bonus, int index, QLBattleGuiBonusesBehaviour.BonusInfo icon)
		{
			BonusIndex = index;
			_cost.text = bonus.Stats.Cost.ToString();

			var builder = new StringBuilder();
			AppendDescription(builder, GameMaster.World.BattleBonusDescriptions.GetName(bonus.Stats.Effect));
			AppendDescription(builder, GameMaster.World.BattleBonusDescriptions.GetFormattedValue(bonus));

			// A duration of 0 reads as instant and anything above 10000 as infinite; for example,
			// 5 falls through to the formatted duration text.
			if (bonus.Stats.Duration == 0)
			{
				AppendDescription(builder, Lexicon.GetByTextTag("I_BATTLE_BONUS_TIME_INSTANT"));
			}
			else if (bonus.Stats.Duration > 10000)
			{
				AppendDescription(builder, Lexicon.GetByTextTag("I_BATTLE_BONUS_TIME_INFINITE"));
			}
			else
			{
				AppendDescription(builder, Lexicon.GetByTextTag("I_BATTLE_BONUS_TIME_DURATION", bonus.Stats.Duration));
			}
			_name.text = builder.ToString();

			// A null warrior gives false, so the button is drawn inactive instead of throwing.
			bool activeButton = warrior?.CanUseBonus(bonus) == true;
			_button.interactable = activeButton;
			_cost.color = activeButton ? _costActive : _costInactive;
			_name.alpha = activeButton ? 1f : 0.5f;

			for (int i = 0; i < _changeColor.Length; i++)
			{
				_changeColor[i].color = activeButton ? Color.white : _iconInactiveColor;
			}
			// Without icon info the icon object is hidden and the shadow colour is left as it was.
			if (icon == null)
			{
				_icon.gameObject.Deactivate();
			}
			else
			{
				_icon.sprite = icon.GetIcon();
				_icon.SetNativeSize();
				
				// The red channel of the inactive icon colour serves as one brightness factor for
				// the shadow's RGB, while its alpha is kept; with red 0.5, a white shadow becomes
				// mid grey.
				float colorMul = activeButton ? 1f : _iconInactiveColor.r;
				_shadow.color = new Color(icon.Shadow.r * colorMul, icon.Shadow.g * colorMul, icon.Shadow.b * colorMul, icon.Shadow.a);
				_icon.gameObject.Activate();
			}
		}

		/// <summary>
		/// Puts a newline only between entries, so the first line has no leading break; a null
		/// builder or empty text adds nothing.
		/// </summary>
		private static void AppendDescription(StringBuilder output, string text)
		{
			if (output == null || string.IsNullOrEmpty(text))
			{
				return;
			}
			if (string.IsNullOrEmpty(text) == false)
			{
				output.AppendFormat("{0}{1}", output.Length > 0 ? "\n" : string.Empty, text);;
			}
		}
	}
}
