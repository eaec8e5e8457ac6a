using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// Raised when a write fails because the device has no room left. A write the caller waits
	/// for is critical; a background write (caches) is not.
	/// </summary>
	public class DiskFullEventArgs : EventArgs
	{
		public string FileName { get; }
		public Exception Exception { get; }
		public bool IsCritical { get; }

		public DiskFullEventArgs(string fileName, Exception exception, bool isCritical)
		{
			FileName = fileName;
			Exception = exception;
			IsCritical = isCritical;
		}
	}

	/// <summary>
	/// One lock per file path, so writes and reads of the same file from several threads do not
	/// interleave.
	/// </summary>
	public class ConcurrentFilesManager
	{
		private readonly IFileSystem _fileSystem;
		private readonly Dictionary<string, object> _locks = new Dictionary<string, object>();

		public ConcurrentFilesManager(IFileSystem fileSystem)
		{
			_fileSystem = fileSystem;
		}

		public object GetLock(string absolutePath)
		{
			lock (_locks)
			{
				if (!_locks.TryGetValue(absolutePath, out var fileLock))
					_locks[absolutePath] = fileLock = new object();
				return fileLock;
			}
		}
	}

	/// <summary>
	/// Files of the program under one root folder, addressed by paths relative to it. A file may
	/// be stored gzip-compressed (the caller passes the same flag to load it) and may have a meta
	/// file next to it ("name.meta", JSON) holding values such as "ttl" (seconds to keep) and
	/// "saved" (timestamp of the write).
	/// </summary>
	public class FileStorage
	{
		private const string META_EXTENSION = ".meta";

		public static FileStorage Default { get; private set; } = CreateDefault(Path.Combine(Path.GetTempPath(), "stone_storage"));

		private readonly ConcurrentFilesManager _files;
		private readonly IFileSystem _fileSystem;
		private ITimestampGenerator _timestamper;
		private ISharedObjects _sharedObjects;

		public event EventHandler<DiskFullEventArgs> OnDiskFullEvent;

		public string PersistentDataPath { get; }

		public FileStorage(ConcurrentFilesManager files, IFileSystem fileSystem, ITimestampGenerator timestamper,
			ISharedObjects sharedObjects, string persistentDataPath)
		{
			_files = files;
			_fileSystem = fileSystem;
			_timestamper = timestamper;
			_sharedObjects = sharedObjects;
			PersistentDataPath = persistentDataPath;
			_fileSystem.Directory.CreateDirectory(persistentDataPath);
		}

		/// <summary>
		/// Points <see cref="Default"/> at a new root; the start-up calls it before anything
		/// touches the disk.
		/// </summary>
		public static void Initialize(string persistentDataPath)
		{
			Default = CreateDefault(persistentDataPath);
		}

		private static FileStorage CreateDefault(string path)
		{
			var fileSystem = new FileSystem();
			return new FileStorage(new ConcurrentFilesManager(fileSystem), fileSystem, null, null, path);
		}

		public void SetSharedObjects(ISharedObjects sharedObjects)
		{
			_sharedObjects = sharedObjects;
		}

		public void SetTimestamper(ITimestampGenerator timestamper)
		{
			_timestamper = timestamper;
		}

		public string GetAbsolutePath(string relativePath)
		{
			return string.IsNullOrEmpty(relativePath) ? PersistentDataPath : _fileSystem.Path.Combine(PersistentDataPath, relativePath);
		}

		public bool FileExistsRelativePath(string relativePath)
		{
			return _fileSystem.File.Exists(GetAbsolutePath(relativePath));
		}

		/// <summary>
		/// Saves a text as it is (read back by LoadText without decompressing); a critical save that
		/// fails on a full disk raises OnDiskFullEvent as critical.
		/// </summary>
		public bool SaveFile(string relativePath, string content, Dictionary<string, object> meta = null, bool critical = false, bool withMeta = false)
		{
			var bytes = Encoding.UTF8.GetBytes(content ?? string.Empty);
			return Save(relativePath, bytes, 0, bytes.Length, meta, false, withMeta, critical);
		}

		public bool SaveFile(string relativePath, byte[] data, int offset, int length, Dictionary<string, object> meta, bool compress, bool withMeta)
		{
			return Save(relativePath, data, offset, length, meta, compress, withMeta, true);
		}

		private bool Save(string relativePath, byte[] data, int offset, int length, Dictionary<string, object> meta, bool compress, bool withMeta,
			bool critical)
		{
			var path = GetAbsolutePath(relativePath);
			try
			{
				var bytes = new byte[length];
				Array.Copy(data, offset, bytes, 0, length);
				if (compress)
					bytes = Compress(bytes);
				lock (_files.GetLock(path))
				{
					var dir = _fileSystem.Path.GetDirectoryName(path);
					if (!string.IsNullOrEmpty(dir))
						_fileSystem.Directory.CreateDirectory(dir);
					// Written beside the target first, so a failed write never leaves half a file.
					var temp = path + ".tmp";
					_fileSystem.File.WriteAllBytes(temp, bytes);
					if (_fileSystem.File.Exists(path))
						_fileSystem.File.Delete(path);
					_fileSystem.File.Move(temp, path);
					if (withMeta || meta != null)
						WriteMeta(path, meta);
				}
				return true;
			}
			catch (IOException e) when (IsDiskFull(e))
			{
				GLog.Warning("Disk full while saving file", relativePath);
				OnDiskFullEvent?.Invoke(this, new DiskFullEventArgs(relativePath, e, critical));
				return false;
			}
			catch (Exception e)
			{
				GLog.Warning("Could not save file " + relativePath, e.Message);
				_sharedObjects?.OnInternalError("Could not save file", relativePath, e.Message);
				return false;
			}
		}

		/// <summary>
		/// Saves on a worker thread; onSaved or onError runs on the main thread.
		/// </summary>
		public void SaveFileAsync(string relativePath, byte[] data, Dictionary<string, object> meta, Action onSaved,
			bool compress, bool withMeta, Action<Exception> onError)
		{
			Future.Process(() =>
			{
				var ok = Save(relativePath, data, 0, data.Length, meta, compress, withMeta, false);
				Dispatcher.InvokeAsync(() =>
				{
					if (ok)
						onSaved?.Invoke();
					else
						onError?.Invoke(new IOException("Could not save file " + relativePath));
				});
			});
		}

		/// <returns>the bytes, or null when the file is missing or unreadable.</returns>
		public byte[] LoadFile(string relativePath, bool compressed = false, bool withMeta = false)
		{
			var path = GetAbsolutePath(relativePath);
			try
			{
				byte[] bytes;
				lock (_files.GetLock(path))
				{
					if (!_fileSystem.File.Exists(path))
						return null;
					bytes = _fileSystem.File.ReadAllBytes(path);
				}
				return compressed ? Decompress(bytes) : bytes;
			}
			catch (Exception e)
			{
				GLog.Warning("Could not load file " + relativePath, e.Message);
				return null;
			}
		}

		/// <summary>
		/// Loads on a worker thread; the callback gets the bytes (null when missing) on the main
		/// thread. An exception thrown while handling them goes to onError when one is given.
		/// </summary>
		public void LoadFileAsync(string relativePath, Action<byte[]> onLoaded, bool compressed = false, Action<Exception> onError = null, bool withMeta = false)
		{
			Future.Process(() =>
			{
				var bytes = LoadFile(relativePath, compressed, withMeta);
				Dispatcher.InvokeAsync(() =>
				{
					try
					{
						onLoaded?.Invoke(bytes);
					}
					catch (Exception e) when (onError != null)
					{
						onError(e);
					}
				});
			});
		}

		public string LoadText(string relativePath, bool compressed = false, bool withMeta = false)
		{
			var bytes = LoadFile(relativePath, compressed, withMeta);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		public bool RemoveFile(string relativePath)
		{
			var path = GetAbsolutePath(relativePath);
			try
			{
				lock (_files.GetLock(path))
				{
					if (!_fileSystem.File.Exists(path))
						return false;
					_fileSystem.File.Delete(path);
					if (_fileSystem.File.Exists(path + META_EXTENSION))
						_fileSystem.File.Delete(path + META_EXTENSION);
				}
				return true;
			}
			catch (Exception e)
			{
				GLog.Warning("Could not remove file " + relativePath, e.Message);
				return false;
			}
		}

		/// <summary>
		/// The names of the files in a folder (meta files left out), sorted.
		/// </summary>
		public string[] GetFilesForDirectory(string relativeDirectory)
		{
			var dir = GetAbsolutePath(relativeDirectory);
			if (!_fileSystem.Directory.Exists(dir))
				return new string[0];
			return _fileSystem.Directory.GetFiles(dir)
				.Where(f => !f.EndsWith(META_EXTENSION) && !f.EndsWith(".tmp"))
				.Select(f => _fileSystem.Path.GetFileName(f))
				.OrderBy(f => f, StringComparer.Ordinal)
				.ToArray();
		}

		public bool RemoveDirectory(string relativeDirectory)
		{
			var dir = GetAbsolutePath(relativeDirectory);
			if (!_fileSystem.Directory.Exists(dir))
				return false;
			_fileSystem.Directory.Delete(dir, true);
			return true;
		}

		/// <summary>
		/// Removes every file under the root whose relative path starts with the prefix.
		/// </summary>
		public int RemoveFilesWithPrefixRecursive(string prefix)
		{
			var removed = 0;
			foreach (var file in _fileSystem.Directory.GetFiles(PersistentDataPath, "*", SearchOption.AllDirectories))
			{
				var relative = _fileSystem.Path.GetRelativePath(PersistentDataPath, file);
				if (relative.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal) && !relative.EndsWith(META_EXTENSION))
				{
					if (RemoveFile(relative))
						removed++;
				}
			}
			return removed;
		}

		public Dictionary<string, object> GetMeta(string relativePath)
		{
			var metaPath = GetAbsolutePath(relativePath) + META_EXTENSION;
			if (!_fileSystem.File.Exists(metaPath))
				return new Dictionary<string, object>();
			try
			{
				return JsonConvert.DeserializeObject<Dictionary<string, object>>(_fileSystem.File.ReadAllText(metaPath))
				       ?? new Dictionary<string, object>();
			}
			catch (Exception e)
			{
				GLog.Warning("Broken meta file " + relativePath, e.Message);
				return new Dictionary<string, object>();
			}
		}

		/// <summary>
		/// Removes the files whose meta "ttl" has run out since their "saved" timestamp; files
		/// without a ttl are kept.
		/// </summary>
		public int RemoveOldFiles()
		{
			var now = Now();
			var removed = 0;
			foreach (var metaFile in _fileSystem.Directory.GetFiles(PersistentDataPath, "*" + META_EXTENSION, SearchOption.AllDirectories))
			{
				var relative = _fileSystem.Path.GetRelativePath(PersistentDataPath, metaFile);
				relative = relative.Substring(0, relative.Length - META_EXTENSION.Length);
				var meta = GetMeta(relative);
				if (!meta.TryGetValue("ttl", out var ttl) || !meta.TryGetValue("saved", out var saved))
					continue;
				var ttlSeconds = Convert.ToDouble(ttl);
				if (ttlSeconds > 0 && Convert.ToDouble(saved) + ttlSeconds < now && RemoveFile(relative))
					removed++;
			}
			return removed;
		}

		private void WriteMeta(string absolutePath, Dictionary<string, object> meta)
		{
			var values = meta == null ? new Dictionary<string, object>() : new Dictionary<string, object>(meta);
			values["saved"] = Now();
			_fileSystem.File.WriteAllText(absolutePath + META_EXTENSION, JsonConvert.SerializeObject(values));
		}

		private double Now()
		{
			return _timestamper?.GetTimestamp() ?? (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		private static bool IsDiskFull(IOException e)
		{
			const int ERROR_DISK_FULL = 0x70, ERROR_HANDLE_DISK_FULL = 0x27, ENOSPC = 28;
			var code = e.HResult & 0xFFFF;
			return code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL || code == ENOSPC;
		}

		private static byte[] Compress(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
					gzip.Write(data, 0, data.Length);
				return output.ToArray();
			}
		}

		private static byte[] Decompress(byte[] data)
		{
			using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				input.CopyTo(output);
				return output.ToArray();
			}
		}
	}

	public static class FileStorageExtensions
	{
		public static bool SaveFile(FileStorage storage, string relativePath, byte[] data, Dictionary<string, object> meta, bool compress, bool withMeta)
		{
			return storage.SaveFile(relativePath, data, 0, data.Length, meta, compress, withMeta);
		}
	}
}
