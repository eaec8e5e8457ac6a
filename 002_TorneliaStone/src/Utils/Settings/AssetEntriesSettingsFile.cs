using System;
using System.Collections.Generic;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Resources.AssetsDownloading;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// The list of downloaded asset entries, too large for the settings bundle, kept in a file of
	/// its own in the FlatBuffers layout of <see cref="SettingAssetEntriesSerializer"/>. Changes
	/// stay in memory until <see cref="Store"/>.
	/// </summary>
	public class AssetEntriesSettingsFile
	{
		private readonly string _fileName;
		private readonly FileStorage _fileStorage;
		private readonly SettingAssetEntriesSerializer _serializer = new SettingAssetEntriesSerializer();
		private List<AssetEntry> _entries;

		public AssetEntriesSettingsFile(string fileName, FileStorage fileStorage = null)
		{
			_fileName = fileName;
			_fileStorage = fileStorage;
		}

		private FileStorage Storage
		{
			get { return _fileStorage ?? FileStorage.Default; }
		}

		public bool Exists()
		{
			lock (this)
				return _entries != null || Storage.FileExistsRelativePath(_fileName);
		}

		/// <summary>
		/// The entries (an empty list when none were stored). The list is the held one: change
		/// it through <see cref="Set"/> or <see cref="AddOrReplace"/>.
		/// </summary>
		public List<AssetEntry> Get()
		{
			lock (this)
			{
				if (_entries != null)
					return _entries;
				var data = Storage.LoadFile(_fileName);
				_entries = new List<AssetEntry>();
				if (data != null)
				{
					try
					{
						_entries = (List<AssetEntry>)_serializer.Deserialize<List<AssetEntry>>(data, null);
					}
					catch (Exception e)
					{
						GLog.Warning("Cached assets list is broken, starting empty", e.Message);
					}
				}
				return _entries;
			}
		}

		public void Set(List<AssetEntry> entries)
		{
			lock (this)
				_entries = entries ?? new List<AssetEntry>();
		}

		/// <summary>
		/// Puts the entry in the list, replacing one of the same graphic id.
		/// </summary>
		public void AddOrReplace(AssetEntry entry)
		{
			lock (this)
			{
				var entries = Get();
				entries.RemoveAll(e => e.GraphicId == entry.GraphicId);
				entries.Add(entry);
			}
		}

		public void Store()
		{
			lock (this)
			{
				if (_entries == null)
					return;
				var data = _serializer.Serialize(_entries, null);
				Storage.SaveFile(_fileName, data, 0, data.Length, null, false, false);
			}
		}

		public void Delete()
		{
			lock (this)
			{
				_entries = null;
				Storage.RemoveFile(_fileName);
			}
		}
	}
}
