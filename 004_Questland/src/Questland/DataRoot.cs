namespace Questland
{ 
	using System.Text;
	using DataEntity;
	using Tornelia.Stone.Utils;

	public class DataRoot : IDataRoot
	{
		/// <summary>
		/// Policies are registered before the Entity is built, because the Entity takes them. Both
		/// the root and /data get DisableUpdateWithEmptyData.
		/// </summary>
		public DataRoot()
		{
			Policies = new Policies();
			Policies.Add(@"/data", new Policy(new Policy.DisableUpdateWithEmptyData()));
			Policies.Add(@"/", new Policy(new Policy.DisableUpdateWithEmptyData()));

			Instance = new Entity(Policies);

			// Each construction adds another pair of log handlers and repoints
			// InterEntity.DataRoot to the newest Entity.
			Log.LogEntity += LogEntity;
			Log.LogException += LogException;
			InterEntity.DataRoot = Instance;
		}

		public Entity Instance { get; private set; }
		public Policies Policies { get; private set; }

		/// <summary>The key of the reply's data under the root.</summary>
		public const string TagData = InterEntity.ROOT;

		/// <summary>The key of the game's configuration under the data.</summary>
		public const string TagConfig = "config";

		/// <summary>The key of the guild settings under the configuration.</summary>
		public const string TagGuilds = "guilds";

		/// <summary>The path of the name under the data, or under the root when underData is false.</summary>
		public static string CreatePolicyPath(string name, bool underData)
		{
			return underData ? CreatePolicyPath(name) : "/" + name;
		}

		/// <summary>The path of the names one below the other, under the data or under the root.</summary>
		public static string CreatePolicyPath(string name1, string name2, string name3, bool underData)
		{
			return underData ? CreatePolicyPath(name1, name2, name3) : "/" + name1 + "/" + name2 + "/" + name3;
		}

		/// <summary>
		/// E.g. ("a", "b") gives "/data/a/b"; null or no names gives "/data".
		/// </summary>
		public static string CreatePolicyPath(params string[] names)
		{
			var destination = new StringBuilder(@"/data");
			if (names != null)
			{
				for (var i = 0; i < names.Length; ++i)
				{
					destination.AppendFormat(@"/{0}", names[i]);
				}
			}
			return destination.ToString();
		}

		void LogException(System.Exception e)
		{
			GLog.Error(string.Format("de[exception]\n{0}", e.Message));
		}

		void LogEntity(Entity entity, EntityActionType type, object param)
		{
			if (!GameplaySettings.LogEntity.Get())
			{
				return;
			}

			// Placeholders are used out of numeric order: the output runs id, type, path, param.
			GLog.Info(string.Format("de[{0}] ({2}) {1} {3}", 
				entity.UniqueID, entity.FullPathString, type, param != null ? param.ToString() : string.Empty));
		}

		public delegate void NetworkActionDelegate(bool success, string error);

		/// <summary>
		/// Success only when the value at keys is exactly "ok". The delegate gets the raw status
		/// either way, so its error argument is "ok" on success.
		/// </summary>
		public static bool HandleReturnStatus(NetworkActionDelegate actionDelegate, params object[] keys)
		{
			var inter = new InterEntity(false, keys);
			string status = inter.Value<string>();
			bool success = status == @"ok";
			
			if (actionDelegate != null)
			{
				actionDelegate(success, status);
			}

			return success;
		}
	}
}
