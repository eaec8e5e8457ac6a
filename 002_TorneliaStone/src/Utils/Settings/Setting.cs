using System;
using System.Text;
using Newtonsoft.Json;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// What every setting offers whatever its value type.
	/// </summary>
	public interface ISetting
	{
		string Name { get; }
	}

	/// <summary>
	/// A named value in a <see cref="StoredSettings"/> bundle. Two settings are equal when they
	/// have the same name.
	/// </summary>
	public abstract class Setting : ISetting, IEquatable<Setting>
	{
		public string Name { get; }

		protected Setting(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("A setting needs a name", nameof(name));
			Name = name;
		}

		public bool Equals(Setting other)
		{
			return other != null && other.Name == Name;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Setting);
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Turns values into JSON text bytes and back.
	/// </summary>
	public class JsonSettingSerializer : ISettingSerializer
	{
		public static readonly JsonSettingSerializer Instance = new JsonSettingSerializer();

		public byte[] Serialize(object ob, Func<byte[], byte[]> encryptDecryptMethod)
		{
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ob));
			return encryptDecryptMethod == null ? bytes : encryptDecryptMethod(bytes);
		}

		public object Deserialize<T>(byte[] data, Func<byte[], byte[]> encryptDecryptMethod)
		{
			var bytes = encryptDecryptMethod == null ? data : encryptDecryptMethod(data);
			return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
		}
	}

	/// <summary>
	/// A typed setting. The value is read from the bundle on first use and cached; Set writes it
	/// to the bundle (kept on disk at the bundle's next Store, or at once with StoreImmediately).
	/// A value that cannot be read back gives the default.
	/// </summary>
	public class Setting<T> : Setting, ISetting<T>
	{
		private readonly StoredSettings _storage;
		private ISettingSerializer _serializer = JsonSettingSerializer.Instance;
		private T _defaultValue;
		private T _cached;
		private bool _isCached;

		/// <summary>
		/// Called with the new value after each successful Set.
		/// </summary>
		public Action<T> AfterSet;

		/// <summary>
		/// Turns the value given to Set into the one stored (e.g. clamps it).
		/// </summary>
		public Func<T, T> BeforeSet;

		/// <summary>
		/// The name the value is stored under.
		/// </summary>
		public string Key
		{
			get { return Name; }
		}

		public Setting(string name, T defaultValue = default(T))
			: this(null, name, defaultValue)
		{
		}

		public Setting(StoredSettings storage, string name, T defaultValue = default(T))
			: base(name)
		{
			_storage = storage;
			_defaultValue = defaultValue;
		}

		private StoredSettings Storage
		{
			get { return _storage ?? StoredSettings.Default; }
		}

		public T Get()
		{
			lock (this)
			{
				if (_isCached && Storage.Version == _cachedVersion)
					return _cached;

				var data = Storage.GetRaw(Name);
				_cached = DefaultValue();
				if (data != null)
				{
					try
					{
						_cached = (T)_serializer.Deserialize<T>(data, Storage.EncryptDecrypt);
					}
					catch (Exception e)
					{
						GLog.Warning("Could not read setting " + Name, e.Message);
						_cached = DefaultValue();
					}
				}
				_isCached = true;
				_cachedVersion = Storage.Version;
				return _cached;
			}
		}

		private int _cachedVersion;

		/// <summary>
		/// The value of a setting never stored: its default, or for a collection with no default a
		/// new empty one, so callers can read and modify it at once (other objects stay null).
		/// </summary>
		private T DefaultValue()
		{
			var type = typeof(T);
			// an object default is handed out as a copy, so modifying the value never changes the default
			if (_defaultValue != null && type.IsClass && type != typeof(string))
				return (T)_serializer.Deserialize<T>(_serializer.Serialize(_defaultValue, Storage.EncryptDecrypt), Storage.EncryptDecrypt);
			if (_defaultValue != null || !typeof(System.Collections.IEnumerable).IsAssignableFrom(type) || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null)
				return _defaultValue;
			return Activator.CreateInstance<T>();
		}

		public bool Set(T value)
		{
			if (BeforeSet != null)
				value = BeforeSet(value);
			byte[] data;
			try
			{
				data = _serializer.Serialize(value, Storage.EncryptDecrypt);
			}
			catch (Exception e)
			{
				GLog.Warning("Could not write setting " + Name, e.Message);
				return false;
			}

			lock (this)
			{
				Storage.SetRaw(Name, data);
				_cached = value;
				_isCached = true;
				_cachedVersion = Storage.Version;
			}
			AfterSet?.Invoke(value);
			return true;
		}

		public void Modify(Func<T, T> execute)
		{
			lock (this)
				Set(execute(Get()));
		}

		/// <summary>
		/// For reference values changed in place: the action edits the value, which is then
		/// written back.
		/// </summary>
		public void ModifyInPlace(Action<T> execute)
		{
			lock (this)
			{
				var value = Get();
				execute(value);
				Set(value);
			}
		}

		public void Delete()
		{
			lock (this)
			{
				Storage.RemoveRaw(Name);
				_isCached = false;
			}
		}

		public bool Exists()
		{
			return Storage.GetRaw(Name) != null;
		}

		public void StoreImmediately()
		{
			Storage.Store();
		}

		public void OverrideDefault(T value)
		{
			lock (this)
			{
				_defaultValue = value;
				_isCached = false;
			}
		}

		public void SetSerializer(ISettingSerializer serializer)
		{
			lock (this)
			{
				_serializer = serializer ?? JsonSettingSerializer.Instance;
				_isCached = false;
			}
		}
	}
}
