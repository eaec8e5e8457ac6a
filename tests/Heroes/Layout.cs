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
						// A row holding a script of the game is a blank prefab of its own, its references filled.
						var row = element.Assembly == script.Assembly ? Prefabs.Create(element) : new GameObject();
						row.name = f.Name + i;
						row.transform.SetParent(prefab.transform, false);
						row.SetActive(true);
						list.Add(element == typeof(GameObject) ? (object)row : row.GetComponent(element) ?? row.AddComponent(element));
					}
				}
			}
			return prefab;
		}

		/// <summary>What the layout sets in a script's serialized field.</summary>
		public static void Set(object script, string field, object value)
		{
			Field(script, field).SetValue(script, value);
		}

		/// <summary>The object a script's serialized field holds.</summary>
		public static T Get<T>(object script, string field)
		{
			return (T)Field(script, field).GetValue(script);
		}

		static FieldInfo Field(object script, string field)
		{
			for (Type t = script.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null)
					return f;
			}
			throw new MissingFieldException(script.GetType().Name, field);
		}
	}
}
