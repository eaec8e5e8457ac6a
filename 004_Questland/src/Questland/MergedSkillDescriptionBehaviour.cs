/*
 * Fills one skill row with dot markers, an icon, a name and a description. The spell-based Setup
 * picks the icon from the spell's target, or the basic-attack texts when there is no spell. It
 * rewrites the first number in the description as a damage range with DamageDesc. The text-based
 * Setup hides the icon and shows the given strings. Both Setups share the dot and colour steps.
 */
using DataEntity;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Logging;
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class MergedSkillDescriptionBehaviour : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] _dots;
		[SerializeField]
		private Image _skillImage;
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _description;
		[SerializeField]
		private Sprite _mainAttack;
		[SerializeField]
		private Sprite _singleAttack;
		[SerializeField]
		private Sprite _healSelf;
		[SerializeField]
		private Sprite _aoeAttack;
		[SerializeField]
		private Image[] _dotsIcons;
		[SerializeField]
		private CanvasGroup _canvasGroup;

		public void Setup(BattleDotsGridBehaviour.SkillDescription desc, Color color, bool visible)
		{
			// A skill that is not visible is drawn at half opacity rather than hidden.
			_canvasGroup.alpha = visible ? 1f : 0.5f;
			for (int i = 0; i < _dots.Length; i++)
				_dots[i].Deactivate();
			for (int c = 0; c < _dotsIcons.Length; c++)
				_dotsIcons[c].color = color;

			// Only counts 1, 2 and 4 light a marker, using slots 0, 1 and 2, so `_dots` needs at
			// least three entries. Any other count leaves every marker hidden.
			switch (desc.DotCount)
			{
				case 1:
					_dots[0].Activate();
					break;
				case 2:
					_dots[1].Activate();
					break;
				case 4:
					_dots[2].Activate();
					break;
			}

			_skillImage.gameObject.Activate();

			// With no spell the row describes the basic attack, and the damage argument falls back
			// to "0" when there is no warrior.
			if (desc.Spell == null)
			{
				_skillImage.sprite = _mainAttack;
				_name.text = Lexicon.GetByTextTag("T_BASIC_ATTACK");
				_description.text = Lexicon.GetByTextTag("I_BASIC_ATTACK_INFO",
					desc.Warrior != null ? DamageDesc((int)desc.Warrior.InitialStats.Attack, desc.Min, desc.Max) : "0", 1);
				return;
			}

			// A target type not listed here keeps whatever sprite the image already had.
			switch (desc.Spell.Stats.Target)
			{
				case SpellTargetType.Enemy:
					_skillImage.sprite = _singleAttack;
					break;
				case SpellTargetType.Self:
					_skillImage.sprite = _healSelf;
					break;
				case SpellTargetType.AllEnemies:
					_skillImage.sprite = _aoeAttack;
					break;
			}

			string name = desc.Spell.Stats.Name;
			string description = desc.Spell.Stats.Description;

			try
			{
				// Only the first number wrapped in `>` and `<` is replaced. For example, ">120<"
				// with Min 80 and Max 120 becomes ">96 - 144<". The length check skips
				// single-digit values such as ">5<". Any exception is logged, and the description
				// is kept unchanged.
				Match matches = Regex.Match(description, ">[0-9]+<");
				if (matches.Success)
				{
					Group group = matches.Groups[0];
					string damage = group.Value;
					if (damage.Length > 3 && int.TryParse(damage.Substring(1, damage.Length - 2), out var baseDamage))
					{
						string start = description.Substring(0, group.Index);
						string end = description.Substring(group.Index + damage.Length);
						description = start + ">" + DamageDesc(baseDamage, desc.Min, desc.Max) + "<" + end;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}

			_name.text = string.IsNullOrEmpty(name) ? string.Empty : name;
			_description.text = string.IsNullOrEmpty(description) ? string.Empty : description;
		}

		/// <summary>
		/// Used for rune rows, where the count selects the marker just as DotCount does, and no
		/// icon is shown.
		/// </summary>
		public void Setup(string name, string description, Color color, int count)
		{
			_skillImage.gameObject.Deactivate();
			_canvasGroup.alpha = 1f;
			for (int i = 0; i < _dots.Length; i++)
				_dots[i].Deactivate();
			for (int c = 0; c < _dotsIcons.Length; c++)
				_dotsIcons[c].color = color;

			switch (count)
			{
				case 1:
					_dots[0].Activate();
					break;
				case 2:
					_dots[1].Activate();
					break;
				case 4:
					_dots[2].Activate();
					break;
			}

			_name.text = name;
			_description.text = description;
		}

		/// <summary>
		/// Min and max are percentages of the base damage. For example, damage 200 with min 90 and
		/// max 110 gives the rounded values 180 and 220, shown as "180 - 220". When min equals max,
		/// only one number is returned.
		/// </summary>
		private string DamageDesc(int damage, int min, int max)
		{
			string minStr = StringFormatter.StatNumber(GMath.Round(damage * (min / 100f)), false);
			string maxStr = StringFormatter.StatNumber(GMath.Round(damage * (max / 100f)), false);
			return min == max ? minStr : $"{minStr} - {maxStr}";
		}
	}
}
