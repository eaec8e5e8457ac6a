/*
 * Stores, finds and deletes bundle files kept in one folder of a FileStorage, turning bundle file
 * names into paths under that folder. Every method first checks the storage, so after Dispose
 * clears it, calls return false, an empty array or null without touching files. Save failures are
 * also reported through the error callback.
 */
using System;
using System.IO;

namespace Tornelia.Stone.Resources.Internal
{
	internal interface IAssetBundleStorageProvider : IDisposable
	{
		bool HasData(string fileName);
		bool SaveData(string fileName, byte[] data, int offset, int length);
		bool DeleteData(string fileName);
		bool DeleteDataFullPath(string absolutePath);
		string GetAbsoluteFilePath(string fileName);
		string[] GetStoredFileNames();
		bool Clear();
	}

	/// <summary>
	/// Bundle files in one folder of the file storage, addressed by bundle file name.
	/// </summary>
	internal class AssetBundleStorageProvider : IAssetBundleStorageProvider
	{
		private readonly string _folder;
		private readonly Action<string> _onError;
		private FileStorage _fileStorage;

		public AssetBundleStorageProvider(string folder, Action<string> onError, FileStorage fileStorage)
		{
			_folder = folder;
			_onError = onError;
			_fileStorage = fileStorage;
		}

		private string Relative(string fileName)
		{
			return Path.Combine(_folder, fileName);
		}

		public bool HasData(string fileName)
		{
			// Empty names count as absent.
			return !string.IsNullOrEmpty(fileName) && _fileStorage != null && _fileStorage.FileExistsRelativePath(Relative(fileName));
		}

		public bool SaveData(string fileName, byte[] data, int offset, int length)
		{
			if (_fileStorage == null)
				return false;
			if (_fileStorage.SaveFile(Relative(fileName), data, offset, length, null, false, false))
				return true;
			_onError?.Invoke("Could not store bundle " + fileName);
			return false;
		}

		public bool DeleteData(string fileName)
		{
			return _fileStorage != null && _fileStorage.RemoveFile(Relative(fileName));
		}

		/// <summary>
		/// Deletes by absolute path; only files inside this provider's folder are touched.
		/// </summary>
		public bool DeleteDataFullPath(string absolutePath)
		{
			if (_fileStorage == null || string.IsNullOrEmpty(absolutePath))
				return false;
			// GetFullPath resolves ".." segments before the comparison. The root gets a trailing
			// separator so a sibling folder with a similar name does not match. With root
			// /data/bundles/, the path /data/bundles2/x is refused, while /data/bundles/a.bundle
			// is deleted as a.bundle.
			var root = Path.GetFullPath(_fileStorage.GetAbsolutePath(_folder)) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath(absolutePath);
			// Ordinal comparison, so differences in letter case count as outside the folder.
			if (!full.StartsWith(root, StringComparison.Ordinal))
				return false;
			return DeleteData(full.Substring(root.Length));
		}

		public string GetAbsoluteFilePath(string fileName)
		{
			return _fileStorage?.GetAbsolutePath(Relative(fileName));
		}

		/// <summary>
		/// Names of the stored bundle files.
		/// </summary>
		public string[] GetStoredFileNames()
		{
			if (_fileStorage == null)
				return new string[0];
			var files = _fileStorage.GetFilesForDirectory(_folder);
			// Strips directory parts in place, leaving bare names in the form HasData and
			// DeleteData take.
			for (int i = 0; i < files.Length; i++)
				files[i] = Path.GetFileName(files[i]);
			return files;
		}

		public bool Clear()
		{
			return _fileStorage != null && _fileStorage.RemoveDirectory(_folder);
		}

		public void Dispose()
		{
			_fileStorage = null;
		}
	}
}
