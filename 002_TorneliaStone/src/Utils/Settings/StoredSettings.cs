using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Tornelia.Stone.Resources;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// A bundle of settings kept as one file in the file storage: a JSON object mapping each
	/// setting's name to its serialized value (base64). It is read from disk on first use;
	/// changes stay in memory until <see cref="Store"/>.
	/// </summary>
	public class StoredSettings
	{
		private const string DEFAULT_NAME = "settings";

		private static StoredSettings _default;

		private readonly Dictionary<string, byte[]> _values = new Dictionary<string, byte[]>();
		private readonly FileStorage _fileStorage;
		private bool _loaded;

		/// <summary>
		/// Runs once after the first load, e.g. to convert values from an older format.
		/// </summary>
		public Action AfterLoad;

		public string FileName { get; }

		/// <summary>
		/// The file name an earlier layout used for the same bundle.
		/// </summary>
		public string OldFileName { get; }

		public bool IsInitialized
		{
			get { return _loaded; }
		}

		/// <summary>
		/// Grows with every change, so cached readers know when to read again.
		/// </summary>
		internal int Version { get; private set; }

		public static StoredSettings Default
		{
			get { return _default ?? (_default = CreateDefaultSettingsObject(null)); }
		}

		public static StoredSettings CreateDefaultSettingsObject(FileStorage fileStorage)
		{
			return new StoredSettings(DEFAULT_NAME, fileStorage);
		}

		/// <summary>
		/// A bundle of its own file, "name.settings". The flags are accepted for the game's call
		/// shape: the first loads the file now, the second stores after every change.
		/// </summary>
		public static StoredSettings Custom(string name, bool loadNow = false, bool storeOnChange = false)
		{
			var settings = new StoredSettings(name, null) { _storeOnChange = storeOnChange };
			if (loadNow)
				settings.EnsureLoaded();
			return settings;
		}

		private bool _storeOnChange;

		public StoredSettings(string name, FileStorage fileStorage)
		{
			FileName = name + ".settings";
			OldFileName = name + ".dat";
			_fileStorage = fileStorage;
		}

		private FileStorage Storage
		{
			get { return _fileStorage ?? FileStorage.Default; }
		}

		internal Func<byte[], byte[]> EncryptDecrypt
		{
			get { return null; }
		}

		internal byte[] GetRaw(string name)
		{
			EnsureLoaded();
			lock (_values)
				return _values.TryGetValue(name, out var data) ? data : null;
		}

		internal void SetRaw(string name, byte[] data)
		{
			EnsureLoaded();
			lock (_values)
			{
				_values[name] = data;
				Version++;
			}
			if (_storeOnChange)
				Store();
		}

		internal void RemoveRaw(string name)
		{
			EnsureLoaded();
			lock (_values)
			{
				_values.Remove(name);
				Version++;
			}
			if (_storeOnChange)
				Store();
		}

		/// <summary>
		/// The stored text of one setting (its JSON), or null.
		/// </summary>
		public string Value(string name)
		{
			var data = GetRaw(name);
			return data == null ? null : Encoding.UTF8.GetString(data);
		}

		public void Store()
		{
			EnsureLoaded();
			Dictionary<string, string> encoded;
			lock (_values)
				encoded = _values.ToDictionary(kv => kv.Key, kv => Convert.ToBase64String(kv.Value));
			Storage.SaveFile(FileName, JsonConvert.SerializeObject(encoded), null, false, false);
		}

		public void Clear()
		{
			EnsureLoaded();
			lock (_values)
			{
				_values.Clear();
				Version++;
			}
			Store();
		}

		public void ClearExcept(HashSet<Setting> keep)
		{
			EnsureLoaded();
			lock (_values)
			{
				foreach (var name in _values.Keys.ToList())
				{
					if (keep == null || !keep.Any(s => s.Name == name))
						_values.Remove(name);
				}
				Version++;
			}
			Store();
		}

		/// <summary>
		/// Drops what is in memory and reads the file again.
		/// </summary>
		public void ReloadFromFile()
		{
			lock (_values)
			{
				_loaded = false;
				_values.Clear();
				Version++;
			}
			EnsureLoaded();
		}

		private void EnsureLoaded()
		{
			Action afterLoad = null;
			lock (_values)
			{
				if (_loaded)
					return;
				_loaded = true;
				var text = Storage.LoadText(FileName);
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						var encoded = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
						foreach (var kv in encoded)
							_values[kv.Key] = Convert.FromBase64String(kv.Value);
					}
					catch (Exception e)
					{
						GLog.Warning("Settings file " + FileName + " is broken, starting empty", e.Message);
						_values.Clear();
					}
				}
				Version++;
				afterLoad = AfterLoad;
			}
			afterLoad?.Invoke();
		}

		public override string ToString()
		{
			EnsureLoaded();
			var sb = new StringBuilder();
			lock (_values)
			{
				foreach (var kv in _values.OrderBy(kv => kv.Key, StringComparer.Ordinal))
					sb.Append(kv.Key).Append(" = ").AppendLine(Encoding.UTF8.GetString(kv.Value));
			}
			return sb.ToString();
		}
	}
}
