using PygmyMonkey.ColorPalette;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Colours the text component on its object with colour ColorIndex of the current palette, or of
	/// the chosen palette (customPaletteIndex) when react is SpecificColorIndex.
	/// </summary>
	public class UUITextMeshProColorPalette : ColorPaletteObject
	{
		public int ColorIndex;

		private TMP_Text _text;

		public override void updateColor()
		{
			_text = _text ?? GetComponent<TMP_Text>();
			if (_text == null)
			{
				return;
			}
			_text.color = getColor();
		}

		/// <summary>default(Color) when the palette has no colour at ColorIndex.</summary>
		public override Color getColor()
		{
			var data = ColorPaletteData.Singleton;
			var palette = react == React.SpecificColorIndex
				? (customPaletteIndex >= 0 && customPaletteIndex < data.colorPaletteList.Count ? data.colorPaletteList[customPaletteIndex] : null)
				: (data.currentPaletteIndex >= 0 && data.currentPaletteIndex < data.colorPaletteList.Count ? data.getCurrentPalette() : null);
			if (palette == null || ColorIndex < 0 || ColorIndex >= palette.colorInfoList.Count)
			{
				return default(Color);
			}
			return palette.colorInfoList[ColorIndex].color;
		}
	}
}
