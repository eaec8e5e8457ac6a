// Stand-in for PygmyMonkey.ColorPalette's palette store: named palettes of named colours, one of
// them current. The plugin keeps them in an editor-made asset; here they are read from the JSON
// text resource "ColorPaletteData" (Resources folder), for example
// {"currentPaletteIndex":0,"colorPaletteList":[{"name":"Hero_Hair","colorInfoList":
//   [{"name":"black","color":{"r":0,"g":0,"b":0,"a":1}}]}]}.
// Without that resource the store holds no palette.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace PygmyMonkey.ColorPalette
{
    public class ColorInfo
    {
        public string name;
        public Color color;
    }

    public class ColorPalette
    {
        public string name;
        public List<ColorInfo> colorInfoList = new List<ColorInfo>();
    }

    public class ColorPaletteData : ScriptableObject
    {
        const string ResourceName = "ColorPaletteData";

        static ColorPaletteData _singleton;

        public List<ColorPalette> colorPaletteList = new List<ColorPalette>();
        public int currentPaletteIndex;

        /// <summary>The store, read from the resource on first use.</summary>
        public static ColorPaletteData Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = CreateInstance<ColorPaletteData>();
                    TextAsset source = Resources.Load<TextAsset>(ResourceName);
                    if (source != null)
                    {
                        JsonConvert.PopulateObject(source.text, _singleton);
                    }
                }

                return _singleton;
            }
        }

        public ColorPalette getCurrentPalette()
        {
            return colorPaletteList[currentPaletteIndex];
        }

        /// <summary>-1 when no palette has the name.</summary>
        public int getPaletteIndexFromName(string paletteName)
        {
            return colorPaletteList.FindIndex(p => p.name == paletteName);
        }

        /// <summary>Null when no palette has the name.</summary>
        public ColorPalette fromName(string paletteName)
        {
            return colorPaletteList.Find(p => p.name == paletteName);
        }
    }
}
