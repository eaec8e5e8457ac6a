/*
 * Formats a color's RGB as #RRGGBB, clamping channels to 0..1 then truncating to 0-255; alpha
 * ignored.
 */
using UnityEngine;

namespace Questland
{
	public static class ColorExtensions
	{
		public static string ToRGBHex(this Color c)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
		}
 
		private static byte ToByte(float f)
		{
			f = Mathf.Clamp01(f);
			return (byte)(f * 255);
		}
	}
}
