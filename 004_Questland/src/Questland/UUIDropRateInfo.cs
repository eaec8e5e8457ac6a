/*
 * Builds a text list of drop chances inside a layout container and has a switch to show or hide
 * it. Each call to Setup destroys the previous lines. It then writes one line per item group and
 * quality, colored from the "Item_Quality" palette. Extra rewards follow, each after a blank line:
 * either a single item with its chance, or a header plus that entry's own group lines. The layout
 * is rebuilt at once so the container fits the new lines.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PygmyMonkey.ColorPalette;

namespace Questland
{
    public class QLDropRateText : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public UUITextMeshProColorPalette palette;
    }

	public class UUIDropRateInfo : MonoBehaviour
	{
		[Header("Text")]
		[SerializeField]
		private GameObject _linePrefab;

		[SerializeField]
		private Transform _textContainer;

		[SerializeField]
		private SwitchBehaviour _switch;

		[SerializeField]
		private bool _defaultValue;

		[SerializeField]
		private string _clientString = "L_DROP_RATE";

		[SerializeField]
		private string _clientStringExtra = "L_DROP_RATE_EXTRA";

		[SerializeField]
		private string _clientStringExtraHeader = "L_DROP_RATE_EXTRA_LOOT_HEADER";

		[Header("General")]

		[SerializeField]
		private string _paletteName = "Item_Quality";

		private readonly List<TextMeshProUGUI> _labels = new List<TextMeshProUGUI>();

        /// <summary>
        /// Maps item groups to lexicon tags. Only these four groups can be listed; any other group
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<GearItem.ItemGroup, string> DropGroupToName = new Dictionary<GearItem.ItemGroup, string>()
        {
            {GearItem.ItemGroup.Wearable, "L_DROPRATE_GEAR"},
            {GearItem.ItemGroup.Orb, "L_DROPRATE_ORB"},
            {GearItem.ItemGroup.Part, "L_DROPRATE_PART"},
            {GearItem.ItemGroup.Usable, "L_DROPRATE_USABLE"},
        };


        private void OnEnable()
		{
			_switch.SetValue(_defaultValue, false);
        }

		public void Setup(DropRatesData data)
		{
			// Null data or null groups returns early and leaves the previous lines in place.
			if (data == null || data.groups == null)
				return;

			for (int i = 0; i < _labels.Count; i++)
			{
				Destroy(_labels[i].gameObject);
			}
			_labels.Clear();

			SetupDropRates(data);

			// Rebuilding now makes the container's size match the new lines in this same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_textContainer as RectTransform);
		}

		public void SwitchOnOff()
		{
			_switch.SetValue(!_switch.Value, true);
		}

		protected void SetupDropRates(DropRatesData data)
		{
			DisplayDropRateData(data);

			// Nested drop rates are shown one level deep only, because DisplayDropRateData does
			// not walk their extra entries.
			if (data.extra != null && data.extra.Count > 0)
			{
				for (int i = 0; i < data.extra.Count; i++)
				{
					CreateEmptyLine();
					if (data.extra[i].dropRates == null)
					{
						// An extra entry without drop rates names a single item, created from its
						// id for its display name.
						GearItem loot = GearItem.CreateItem(data.extra[i].itemId);
						CreateLabelWithText(_clientStringExtra, data.extra[i].chance, loot.Name);
					}
					else
					{
						CreateLabelWithText(_clientStringExtraHeader, data.extra[i].chance);
						DisplayDropRateData(data.extra[i].dropRates);
					}
				}
			}
		}

		protected void DisplayDropRateData(DropRatesData data)
		{
			if (data == null)
				return;

			int paletteIndex = ColorPaletteData.Singleton.getPaletteIndexFromName(_paletteName);
			List<ColorInfo> list = ColorPaletteData.Singleton.colorPaletteList[paletteIndex].colorInfoList;

			for (int i = 0; i < data.groups.Count; i++)
			{
				// chances[j] is paired by index with qualities[j] of the same group.
				for (int j = 0; j < data.groups[i].qualities.Count; j++)
				{
					// Arguments are chance, quality name, group name and a "#RRGGBB" color, picked
					// from the palette by the quality's color index.
					CreateLabelWithText(_clientString, data.groups[i].chances[j], Lexicon.GetItemQuality(data.groups[i].qualities[j]), Lexicon.GetByTextTag(DropGroupToName[data.groups[i].group]), "#" + ColorUtility.ToHtmlStringRGB(list[GearItem.GetColorIndexFromQuality(data.groups[i].qualities[j])].color));
				}
			}
		}

		protected TextMeshProUGUI CreateLabelWithText(string clientString, params object[] arguments)
		{
			// Each line is a fresh prefab instance, tracked in _labels so the next Setup destroys
			// it.
			TextMeshProUGUI label = CreateLabel();

			label.enabled = true;
			label.text = Lexicon.GetByTextTag(clientString, arguments);

			_labels.Add(label);

			return label;
		}

		protected TextMeshProUGUI CreateLabel()
		{
			GameObject instantiateObject = Instantiate(_linePrefab, _textContainer);
			return instantiateObject.GetComponent<TextMeshProUGUI>();
		}

		protected void CreateEmptyLine()
		{
			TextMeshProUGUI label = CreateLabel();

			label.enabled = true;
			// The blank spacer line is tracked as well, so it is removed with the rest.
			label.text = "\n";

			_labels.Add(label);
		}
	}
}
