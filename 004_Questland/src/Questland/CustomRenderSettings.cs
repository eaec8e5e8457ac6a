using UnityEngine;

namespace Questland
{
	/// <summary>
	/// What a rendered picture is made with: the side of the square texture in pixels and the colours
	/// its layers are tinted with.
	/// </summary>
	public class CustomRenderSettings
	{
		public int Size;
		public Color[] Colors;
	}
}
