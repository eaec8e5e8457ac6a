// Stand-in for PygmyMonkey.ColorPalette.ColorPaletteObject, the base of components that take
// their colour from a palette: either the current palette or a chosen one.
using UnityEngine;

namespace PygmyMonkey.ColorPalette
{
    public enum React
    {
        SceneColorIndex,
        SpecificColorIndex,
    }

    public abstract class ColorPaletteObject : MonoBehaviour
    {
        public React react = React.SceneColorIndex;
        public int customPaletteIndex;

        /// <summary>Applies getColor() to the component this object colours.</summary>
        public abstract void updateColor();

        public abstract Color getColor();
    }
}
