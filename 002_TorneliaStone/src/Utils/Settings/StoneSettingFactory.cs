/*
 * Makes typed settings that all read and write one StoredSettings bundle, and passes Store, Clear
 * and Dump through to that same bundle.
 */
namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Makes settings in one bundle (the default bundle unless another is given).
	/// </summary>
	public class StoneSettingFactory : ISettingFactory
	{
		private readonly StoredSettings _storage;

		public StoneSettingFactory() : this(null)
		{
		}

		public StoneSettingFactory(StoredSettings storage)
		{
			_storage = storage;
		}

		private StoredSettings Storage
		{
			get { return _storage ?? StoredSettings.Default; }
		}

		public ISetting<T> Create<T>(string name, T defaultValue = default(T))
		{
			return new Setting<T>(Storage, name, defaultValue);
		}

		public void Store()
		{
			Storage.Store();
		}

		public void Clear()
		{
			// Empties every value in the bundle, not only those of settings made here, and writes
			// the emptied file at once.
			Storage.Clear();
		}

		public string Dump()
		{
			return Storage.ToString();
		}
	}
}
