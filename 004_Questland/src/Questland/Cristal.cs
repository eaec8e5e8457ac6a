/*
 * Pairs a crystal id and name with a display colour from a fixed table, and falls back to white
 * for ids outside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class Cristal
	{
		public readonly int ID;
		public readonly string Name;
		public Color Color;

		/// <summary>
		/// Public and static, so any change here affects every crystal built afterwards.
		/// </summary>
		public static Dictionary<int, Color> _colors = new Dictionary<int, Color>()
		{
			{1, new Color(1f, 0f, 0f, 1f)},
			{2, new Color(0f, 1f, 0f, 1f)},
			{3, new Color(0f, 0f, 1f, 1f)},
			{4, new Color(1f, 1f, 0f, 1f)},
			{5, new Color(0.5f, 0f, 0.5f, 1f)},
			{6, new Color(1f, 0.65f, 0f, 1f)} 
		};
		
		public Cristal(int id, string name)
		{
			ID = id;
			Name = name;
			if (_colors.ContainsKey(id)) {
				Color = _colors[id];
			} else {
				Color = Color.white;
			}
		}
	}
}
