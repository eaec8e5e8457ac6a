/*
 * Finds MixedGraphics objects held by the base container, either by numeric graphics id or by base
 * name. A name lookup gathers every object whose name equals the name or is the name followed by a
 * version suffix. From those it picks a variant whose version is not above the app's
 * BundleVersion, and remembers the pick per name until Clean or ResetCache.
 */
namespace Questland
{
	using Tornelia.Stone;
	using System.Collections.Generic;
	using System.Linq;
	using Tornelia.Stone.Network;
	using P31RestKit;

	public class CustomGraphics : MultiDataContainer<MixedGraphics, MixedGraphicsData>
	{
		readonly Dictionary<string, MixedGraphics> _cache = new Dictionary<string, MixedGraphics>();

		public MixedGraphics GetMixedGraphicsByID(int id)
		{
			// Looks first among cached picks, which only covers names already resolved, and then
			// among all objects. Either way, the first match wins.
			MixedGraphics result = _cache.FirstOrDefault(x => x.Value.AssetBundleInfo.GraphicsId == id).Value;
			if (result != null)
			{
				return result;
			}
			return Objects.FirstOrDefault(x => x.AssetBundleInfo.GraphicsId == id);
		}

		protected override bool AreSame(MixedGraphicsData a, MixedGraphicsData b)
		{
			return a.Name == b.Name;
		}

		protected override MixedGraphics Create(MixedGraphicsData data)
		{
			return DataObject<MixedGraphicsData>.Create<MixedGraphics>(data);
		}

		/// <summary>
		/// Static, so all instances share it. It is parsed once, on first need. For example,
		/// "1.2.3" becomes [1, 2, 3]; a part that is not a number makes int.Parse throw.
		/// </summary>
		static int[] _currentVersion;
		public void SetupVersion()
		{
			var versions = GameMaster.BundleVersion.Split('.');
			_currentVersion = new int[versions.Length];
			for (int i = 0; i < versions.Length; i++)
			{
				_currentVersion[i] = int.Parse(versions[i]);
			}
		}

		private int[] ComparisonVersion() 
		{
			if (_currentVersion == null)
			{
				SetupVersion();
			}
			return _currentVersion;
		}

		private static bool IsVersionedName(string requested, string proposition)
		{
				if (requested == proposition)
				{
					return true;
				}

				if (!proposition.StartsWith(requested))
				{
					return false;
				}

				// For example, with requested "hero" and proposition "hero_1.2", removing "hero"
				// and the underscores leaves "1.2" for IsVersionString. "hero_" alone leaves
				// nothing and is rejected.
				string versionOnly = proposition.Replace(requested, string.Empty).Replace("_", string.Empty);
				if (versionOnly.Length == 0)
				{
					return false;
				}

				return MixedGraphics.IsVersionString(versionOnly);
		}

		public MixedGraphics Get(string name)
		{
			MixedGraphics result;
			// A cached null is ignored, and the full search runs again.
			if (_cache.TryGetValue(name, out result) && result != null)
			{
				return result;
			}

			var variants = new List<MixedGraphics>();
			for (int i = 0, objectsCount = Objects.Count; i < objectsCount; ++i)
			{
				var obj = Objects[i];
				if (IsVersionedName(name, obj.Name))
				{
					variants.Add(obj);
				}
			}

			// No match is not cached. A single match is cached without any version check. Several
			// matches are sorted, then scanned from the last one down, and the first whose version
			// compares at or below the current one is taken. If none fits, the result is null and
			// nothing is cached.
			switch (variants.Count)
			{
				case 0:
					return null;
				case 1:
					{
						_cache[name] = variants[0];
						return variants[0];
					}
				default:
					{
						variants.Sort(MixedGraphics.CompareVersions);

						for (int i = variants.Count - 1; i >= 0; --i)
						{
							var variant = variants[i];
							var version = variant.Version();
							var compResult = MixedGraphics.CompareVersions(version, ComparisonVersion());
							if (compResult <= 0)
							{
								_cache[name] = variant;
								Log.Message(MessageType.Debug, "version chosen: ", variant.Name);
								return variant;
							}
						}
						return null;
					}
			}
		}

		public override void Clean()
		{
			// After the cache is emptied, later Get calls search the container again.
			ResetCache();
			base.Clean();
		}

		public void ResetCache()
		{
			_cache.Clear();
		}
	}
}
