/*
 * Looks up a color in the PygmyMonkey palette data and writes it to the Graphic on the same object
 * when updateColor runs. getColor picks the palette from the react mode and returns
 * default(Color), with all channels zero, when an index falls outside the palette.
 */
using PygmyMonkey.ColorPalette;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
[AddComponentMenu("PygmyMonkey/QL Image color Pallete ( USE UUI_TEXT_MESHPROCOLORPALLETE)")]
public class QLImageColorPalette : ColorPaletteObject {
    private Graphic _image;
    public int ColorIndex;

    public override void updateColor() {
        // The Graphic is looked up once and cached; without one, nothing is changed.
        _image = _image ?? GetComponent<Graphic>();
        if (_image == null) {
            return;
        }
        _image.color = getColor();
    }

    public override Color getColor() {
        Color col = default(Color);

        if (ColorIndex < 0) {
            ColorIndex = 0;
        }

        if (react == React.SceneColorIndex) {
            if (ColorIndex < ColorPaletteData.Singleton.getCurrentPalette().colorInfoList.Count) {
                col = ColorPaletteData.Singleton.getCurrentPalette().colorInfoList[ColorIndex].color;
            }
        } else if (react == React.SpecificColorIndex) {
            // An out-of-range palette index is clamped down to the last palette and written back
            // into the field, so later calls use the clamped value.
            if (customPaletteIndex > ColorPaletteData.Singleton.colorPaletteList.Count - 1) {
                customPaletteIndex = ColorPaletteData.Singleton.colorPaletteList.Count - 1;
            }
            if (ColorIndex < ColorPaletteData.Singleton.colorPaletteList[customPaletteIndex].colorInfoList.Count) {
                col = ColorPaletteData.Singleton.colorPaletteList[customPaletteIndex].colorInfoList[ColorIndex]
                    .color;
            }
        }

        return col;
    }

    /// <summary>
    /// Reads from the palette chosen by customPaletteIndex whatever react is set to, and truncates
    /// each channel to 0-255. For example, (1, 0.5, 0) gives FF7F00.
    /// </summary>
    public string GetHexColor( int qualityIndex ) {
        var c = ColorPaletteData.Singleton.colorPaletteList[customPaletteIndex].colorInfoList[ qualityIndex ].color;
        return string.Format( "{0:X2}{1:X2}{2:X2}" , ( int )( c.r * 255 ) , ( int )( c.g * 255 ) , ( int ) ( c.b * 255 ) );
    }
}
}
