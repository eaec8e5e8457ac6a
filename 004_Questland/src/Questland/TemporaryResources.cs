using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Prefabs kept only while a battle needs them (the dot template and the pool templates taken
	/// from it), by name, until they are removed when the battle ends.
	/// </summary>
	public class TemporaryResources
	{
		private readonly Dictionary<string, GameObject> _loaded = new Dictionary<string, GameObject>();
		private readonly Dictionary<string, GameObject> _poolTemplates = new Dictionary<string, GameObject>();

		/// <summary>
		/// Loads the prefab of that mixed-graphics name once and keeps it; a kept prefab is handed
		/// over at once. A failed load (null) is handed over but not kept.
		/// </summary>
		public void LoadFromMixedGraphics(string name, Action<GameObject> onLoaded)
		{
			GameObject kept;
			if (_loaded.TryGetValue(name, out kept) && kept != null)
			{
				if (onLoaded != null)
					onLoaded(kept);
				return;
			}

			ResourceLoader.LoadFromMixedGraphics(name, null, loaded =>
			{
				if (loaded != null)
					_loaded[name] = loaded;
				if (onLoaded != null)
					onLoaded(loaded);
			});
		}

		/// <summary>
		/// The kept prefab of that name, or null when it was not loaded (or was removed).
		/// </summary>
		public GameObject GetInstant(string name)
		{
			GameObject kept;
			return _loaded.TryGetValue(name, out kept) ? kept : null;
		}

		public void AddPoolTemplate(string key, GameObject template)
		{
			_poolTemplates[key] = template;
		}

		public void Remove(string name)
		{
			_loaded.Remove(name);
		}

		public void RemoveAll()
		{
			_loaded.Clear();
			_poolTemplates.Clear();
		}
	}
}
