using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Heroes.Tests
{
	/// <summary>
	/// The rows a layout gives a script's lists of labels and objects (a popup's four stat rows:
	/// health, attack, defence, magic): blank children, as many as the layout has.
	/// </summary>
	public static class Layout
	{
		public static GameObject Rows(GameObject prefab, Type script, int count)
		{
			var component = prefab.GetComponent(script);
			for (Type t = script; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() != typeof(List<>)
						|| !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						continue;
					Type element = f.FieldType.GetGenericArguments()[0];
					if (!typeof(Component).IsAssignableFrom(element) && element != typeof(GameObject))
						continue;
					var list = (IList)f.GetValue(component);
					if (list == null || list.Count > 0)
						continue;
					for (int i = 0; i < count; i++)
					{
						var row = new GameObject(f.Name + i);
						row.transform.SetParent(prefab.transform, false);
						list.Add(element == typeof(GameObject) ? (object)row : row.AddComponent(element));
					}
				}
			}
			return prefab;
		}
	}
}
