using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Templates kept only while one activity needs them (a battle's dot and its animations): loaded
	/// once by name, read at once afterwards, and dropped together when the activity ends.
	/// </summary>
	public class TemporaryResources
	{
		private readonly Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();

		/// <summary>
		/// Loads the mixed-graphics template of that name (from what is kept when it was loaded
		/// before) and keeps it; onLoaded gets null when there is none.
		/// </summary>
		public void LoadFromMixedGraphics(string name, Action<GameObject> onLoaded)
		{
			GameObject template;
			if (_templates.TryGetValue(name, out template) && template != null)
			{
				if (onLoaded != null)
					onLoaded(template);
				return;
			}

			ResourceLoader.LoadFromMixedGraphics(name, name, loaded =>
			{
				if (loaded != null)
					_templates[name] = loaded;
				if (onLoaded != null)
					onLoaded(loaded);
			});
		}

		/// <summary>Keeps a template of a pool under its name.</summary>
		public void AddPoolTemplate(string name, GameObject template)
		{
			if (!string.IsNullOrEmpty(name) && template != null)
				_templates[name] = template;
		}

		/// <summary>The kept template of that name; null when it is not loaded.</summary>
		public GameObject GetInstant(string name)
		{
			GameObject template;
			return name != null && _templates.TryGetValue(name, out template) ? template : null;
		}

		public void Remove(string name)
		{
			if (name != null)
				_templates.Remove(name);
		}

		public void RemoveAll()
		{
			_templates.Clear();
		}
	}
}
