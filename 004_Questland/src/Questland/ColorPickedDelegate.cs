using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Receives the colour chosen in the console's colour picker.
    /// </summary>
    public delegate void ColorPickedDelegate(Color color);
}
