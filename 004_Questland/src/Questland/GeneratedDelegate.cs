/*
 * Callback type that hands a Unity Texture2D to its receiver and returns nothing.
 */
using UnityEngine;

namespace Questland
{
    public delegate void GeneratedDelegate(Texture2D texture);
}
