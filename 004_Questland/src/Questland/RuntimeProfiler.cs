/*
 * Tracks memory snapshots and whether the previous session ended cleanly, keeping both in a custom
 * settings store so the next launch can report them. The static constructor starts an app-wide
 * stopwatch and opens that store. Awake registers the single instance and hooks the threaded log
 * callback, and Start reports the stored clean-exit flag before resetting it to false. Focus,
 * pause, quit and exception callbacks rewrite the flag, so a false value at the next start means
 * the process ended without any of them running. Snapshots are built only while CollectMemoryStats
 * is set and are kept both in _lastStats and in the store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tornelia.Stone;
using Tornelia.Stone.Threading;
using UnityEngine;
using UnityEngine.Profiling;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Tornelia.Stone.Collections;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class RuntimeProfiler : MonoBehaviour
	{
		/// <summary>
		/// When false, GetCurrentStats and ParseMemoryInfo yield null and SendData returns early,
		/// but ReceivedMemoryWarning still clears the caches.
		/// </summary>
		public static bool CollectMemoryStats = false;
		/// <summary>
		/// Started in the static constructor, so ElapsedSeconds and MemoryStats.Tr measure from the
		/// first use of this type.
		/// </summary>
		private static readonly Stopwatch Stopwatch = new();
		private static RuntimeProfiler _instance = null;

		public static RuntimeProfiler Instance => _instance;

		private static bool _exceptionOccured = false;

		private const string CONFIG_FILE_NAME = "profiler";
		private static readonly Setting<MemoryStats> LastMemoryStats;
		private static readonly Setting<bool> ApplicationClosedProperly;
		/// <summary>
		/// Read in Start right after ErrorLogger.CheckLastCrash(). Nothing in this class assigns
		/// it.
		/// </summary>
		public static bool AppCrashedPreviousSession; 

		private const string PROFILER_NAME = "mem_stats";
		/// <summary>
		/// 1048576 is 1024 * 1024. Textures under 1 MB still count toward the total but are not
		/// listed.
		/// </summary>
		private const int BYTES_TO_MB = 1048576;
		private const long MIN_TEXTURE_SIZE_TO_LOG_BYTES = 1048576;

		static RuntimeProfiler()
		{
			Stopwatch.Start();
			var settings = StoredSettings.Custom(CONFIG_FILE_NAME, true, true);
			LastMemoryStats = new(settings, "rp_last_mem_stats");
			// Defaults to true, so a launch with no stored value reports the last session as OK.
			ApplicationClosedProperly = new(settings, "rp_app_closed_ok", true);
		}

		public static long ElapsedMillisenods() => Stopwatch.ElapsedMilliseconds;
		public static float ElapsedSeconds() => ElapsedMillisenods() / 1000f;

		private void Awake()
		{
			_instance = this;

			DontDestroyOnLoad(gameObject);

			// The threaded variant can call HandleDebugLog from threads other than the main one.
			Application.logMessageReceivedThreaded += HandleDebugLog;
		}

		private void Start()
		{
			// Precedence: a detected crash wins; otherwise the stored clean-exit flag decides. A
			// false flag is reported as UNKNOWN on Android and as an out-of-memory end on other
			// platforms.
			ErrorLogger.CheckLastCrash();
			if (AppCrashedPreviousSession)
			{
				GLog.StatWithoutLogs("last session end: CRASH");
			}
			else
			{
				if (ApplicationClosedProperly.Get())
				{
					GLog.StatWithoutLogs("last session end: OK");
				}
				else if (Device.Platform == Platform.Android)
				{
					GLog.StatWithoutLogs("last session end: UNKNOWN");
				}
				else
				{
					// The previous session's log is attached once and then cleared.
					// _sendMemoryCrash hands the report over to Update, which waits until
					// GameMaster exists.
					GLog.Stat("last session end: FOOM", ErrorLogger.PreviousSessionLog ?? "<no_logs>");
					ErrorLogger.PreviousSessionLog = null;
					_sendMemoryCrash = true;
				}
			}
			// Note: save whether the application closed properly when we start, and set to false to detect application closing (isFocused variable doesn't work, it stays true if you close application from task manager).
			ApplicationClosedProperly.Set(false);
		}

		private void OnDestroy()
		{
			Application.logMessageReceivedThreaded -= HandleDebugLog;
		}

		#region Generate stats
		[Serializable]
		protected class MemoryStats
		{
			/// <summary>
			/// W marks a snapshot taken on a memory warning, S is the screen, Po and Pc are popup
			/// names, Mu and Mf are used and free bytes, and T with Tmb holds texture details and
			/// their total in MB.
			/// </summary>
			public bool W;
			public readonly float Tr;
			public readonly long Ts;
			public long Mf;
			public long Mu;
			public string S, Po, Pc;
			public float Tmb;
			public List<TextureStats> T;

			public int Hl, Ic;
			public long Cs;
			public int Ca;
			public float Tu;

			/// <summary>
			/// Tr and Ts are fixed at construction: seconds since the stopwatch started, and the
			/// server timestamp.
			/// </summary>
			public MemoryStats()
			{
				Tr = ElapsedSeconds();
				Ts = (long)ServerTimestamp.Get();
			}

			public override string ToString()
			{
				var builder = new System.Text.StringBuilder();
				builder.AppendLine(W ? "memory warning" : "custom");
				// Ts is divided by 1000 for the seconds column, so 1500 prints as 1.5 seconds.
				builder.AppendFormat("time         : {0} ({1} seconds)\n", Ts, StringFormatter.Round(Ts / 1000f));
				builder.AppendFormat("screen       : {0}\n", S ?? "-");
				builder.AppendFormat("popup opened : {0}\n", Po ?? "-");
				builder.AppendFormat("popup closed : {0}\n", Pc ?? "-");

				builder.AppendFormat("mem used     : {0} ({1})\n", Mu, StringFormatter.BytesToHumanReadable(Mu));
				builder.AppendFormat("mem free     : {0} ({1})\n", Mf, StringFormatter.BytesToHumanReadable(Mf));
				builder.AppendFormat("mem total    : {0} ({1})\n", Mu + Mf, StringFormatter.BytesToHumanReadable(Mu + Mf));
				return builder.ToString();
			}
		}

		[Serializable]
		protected struct TextureStats
		{
			public string N;
			public long M;
			public SerializableHashSet<string> Refs;
		}
		#endregion

		#region get stats

		private class ScreenInfo
		{
			public string ForceScreenName;
			public string PopupOpened;
			public string PopupClosed;
		}

		/// <summary>
		/// Builds a fresh snapshot, then lets non-empty ScreenInfo fields replace the screen name
		/// or popup names. With store set it goes through AddStat, which updates both _lastStats
		/// and the persisted setting.
		/// </summary>
		private static MemoryStats GetCurrentStats(bool store, ScreenInfo info = null)
		{
			if (!CollectMemoryStats)
				return null;

			ParseMemoryInfo(out var currentStats, false);
			if (info != null)
			{
				if (!string.IsNullOrEmpty(info.ForceScreenName))
				{
					currentStats.S = info.ForceScreenName;
				}
				if (!string.IsNullOrEmpty(info.PopupOpened))
				{
					currentStats.Po = info.PopupOpened;
				}

				if (!string.IsNullOrEmpty(info.PopupClosed))
				{
					currentStats.Pc = info.PopupClosed;
				}
			}

			if (store)
			{
				AddStat(currentStats);
			}

			return currentStats;
		}

		/// <summary>
		/// Unlike the full snapshots, this ignores CollectMemoryStats and reports only the combined
		/// memory figure.
		/// </summary>
		public static MemoryStatsSimple GetBasicMemoryStats() => new MemoryStatsSimple
		{
			MemoryInUse = GetMemoryUsage(),
		};

		public void ReceivedMemoryWarning()
		{
			MemoryStats stat = null;
			if (CollectMemoryStats)
			{
				// ParseMemoryInfo checks CollectMemoryStats again, so stat is non-null inside this
				// branch.
				ParseMemoryInfo(out stat, true);
				AddStat(stat);
				Log.Message(MessageType.Debug, stat.ToString());
			}

			// The null guards let a memory warning arriving before GameMaster is set up still
			// clear the other caches.
			if (GameMaster.Instance != null && GameMaster.Switcher != null)
			{
				GameMaster.Switcher.ClearUnusedScreens();
			}

			if (ResourceLoader.SpriteCache != null)
				ResourceLoader.SpriteCache.ForceClearAll();

			if (HeroAvatarGetter.Instance != null)
				HeroAvatarGetter.Instance.CleanCache();

			if (GuildBannerGetter.Instance != null)
				GuildBannerGetter.Instance.CleanCache();

			Caching.ClearCache();

			if (GameMaster.Instance != null && GameMaster.Jobs != null)
			{
				// ResourceLoader.Clean runs one frame later, after the caches above have been
				// cleared in this frame.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					ResourceLoader.Clean();
				}, this));
			}
		}
		#endregion
		#region on custom events
		private const string BATTLE_SCREEN_FORMAT = "{0}_{1}";
		private const string BATTLE_STARTED_FORMAT = "Start_{0}";

		private static string GenerateScreenName()
		{
			// In a battle with battle info the name combines screen and location type, e.g.
			// "Battle_<LocationType>". Otherwise it is just the screen's name.
			return GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.Battle || GameMaster.World.CurrentBattleInfo == null
				? GameMaster.Switcher.CurrentScreen.ToString()
				: string.Format(BATTLE_SCREEN_FORMAT, GameMaster.Switcher.CurrentScreen, GameMaster.World.CurrentBattleInfo.Config.LocationType);
		}

		/// <summary>
		/// An exception set the clean-exit flag to true. The next snapshot proves the app is still
		/// running, so the flag goes back to false.
		/// </summary>
		private static void ResetLastException()
		{
			if (!_exceptionOccured)
				return;

			_exceptionOccured = false;
			ApplicationClosedProperly.Set(false);
		}

		private static void ParseMemoryInfo(out MemoryStats stats, bool isMemoryWarning)
		{
			ResetLastException();

			stats = null;
			if (!CollectMemoryStats)
				return;

			// The profiler scope covers the whole gathering step and ends when the using block
			// disposes it.
			using (ProfilerFactory.GetAndStartProfiler(PROFILER_NAME))
			{
				stats = new MemoryStats
				{
					W = isMemoryWarning,
					S = GenerateScreenName(),
					Hl = GameMaster.Hero.Stats.Level,
					Ic = GameMaster.World.Items.ItemsCount(),
					Cs = ResourceLoader.SpriteCache.CurrentCacheSizeBytes(),
					Ca = HeroAvatarGetter.CachedAvatarsCount,
					Tu = ResourceLoader.TimeFromLastUnloadSec
				};

				var popupType = PopupManager.Instance.CurrentPopupType();
				if (popupType != PopupType.None)
				{
					stats.Po = popupType.ToString();
				}

				stats.Mu = GetMemoryUsage();
				// Texture scanning is limited to the editor, and only when the CollectTexturesInfo
				// setting is on.
				if (Application.isEditor && GameplaySettings.CollectTexturesInfo.Get())
				{
					stats.T = GetTextureStats(out stats.Tmb);
				}
			}
		}

		private static long GetMemoryUsage()
		{
			// Adds the managed heap, read without forcing a collection, to Unity's total allocated
			// memory.
			return GC.GetTotalMemory(false) + Profiler.GetTotalAllocatedMemoryLong();
		}

		public static void MarkScreenLoaded()
		{
			GetCurrentStats(true, null);
		}

		public static void OnBattleLoaded()
		{
			// The battle screen name gets a "Start_" prefix, e.g. "Start_Battle_<LocationType>".
			GetCurrentStats(true, new ScreenInfo { ForceScreenName = string.Format(BATTLE_STARTED_FORMAT, GenerateScreenName()) });
		}

		public static void OnPopupOpened(PopupType popup)
		{
			GetCurrentStats(true, new ScreenInfo { PopupOpened = popup.ToString() });
		}

		public static void OnPopupClosed(PopupType popup)
		{
			GetCurrentStats(true, new ScreenInfo { PopupClosed = popup.ToString() });
		}



		public static string GetLastMemoryInfo()
		{
			// Returns an empty string until a snapshot has been stored in this session.
			return _lastStats != null ? _lastStats.ToString() : string.Empty;
		}

		public static string CurrentStatsInfo()
		{
			var stats = GetCurrentStats(false, null);
			return stats != null ? stats.ToString() : "not collected";
		}

		#endregion

		#region Store stats
		private static MemoryStats _lastStats;

		/// <summary>
		/// A null stat clears _lastStats but leaves the previously persisted snapshot in place.
		/// </summary>
		private static void AddStat(MemoryStats stat)
		{
			_lastStats = stat;
			if (stat == null)
				return;

			LastMemoryStats.Set(stat);
		}
		#endregion

		#region Send stat
#pragma warning disable IDE0051
		/// <summary>
		/// Shared by Update and SendData, so once either has sent a request the other does nothing
		/// for this instance.
		/// </summary>
		private bool _dataAlreadySent;
#pragma warning restore IDE0051

		private bool _sendMemoryCrash;

		/// <summary>
		/// Wraps the single snapshot in a list together with hero, device, OS, graphics and version
		/// tags. Returns null with no instance or no stat.
		/// </summary>
		private static string PrepareJson(MemoryStats stat, bool pretty = false)
		{
			if (_instance == null || stat == null)
				return null;

			JsonHelper.TrySerialize(new Dictionary<string, object>
			{
				{TAG_HERO_ID, GameplaySettings.LastHeroID.Get().ToString()},
				{TAG_DEVICE, SystemInfo.deviceModel},
				{TAG_SYSTEM, SystemInfo.operatingSystem},
				{TAG_GRAPHICS, Device.ClientMemeoryName},
				{TAG_VERSION, GameMaster.BundleVersion },
				{TAG_MEMORY_STATS, new List<MemoryStats>{ stat } },
				{TAG_DEVICE_ID, SystemInfo.deviceUniqueIdentifier },
			}, out var str, pretty);

			return str;
		}

		private const string TAG_HERO_ID = "hid";
		private const string TAG_DEVICE = "dev";
		private const string TAG_SYSTEM = "os";
		private const string TAG_GRAPHICS = "gfx";
		private const string TAG_MEMORY_STATS = "s";
		private const string TAG_VERSION = "ver";
		private const string TAG_DEVICE_ID = "did";

		void Update()
		{
			// Sends at most once, outside the editor, and only after Start flagged an
			// out-of-memory end and GameMaster exists.
			if (GameplaySettings.IsEditor() || !_sendMemoryCrash || _dataAlreadySent || !GameMaster.IsInstanceCreated())
				return;

			_dataAlreadySent = true;
			_sendMemoryCrash = false;

			GameMaster.Network.SendRequest(new ConsoleLogMemoryCrashRequest());
		}

		private void SendData()
		{
			// Sends the last persisted snapshot once, and only when collection is on, a device
			// token and a stored snapshot exist, and the app is not in the editor.
			if (!CollectMemoryStats || _dataAlreadySent || !GameMaster.IsInstanceCreated() || !GameplaySettings.DeviceToken.Exists() || Application.isEditor || !LastMemoryStats.Exists())
				return;

			var stat = LastMemoryStats.Get();
			if (stat == null)
				return;

			var json = PrepareJson(stat);
			if (string.IsNullOrEmpty(json))
				return;

			var data = System.Text.Encoding.UTF8.GetBytes(json);
			if (data.Length == 0)
				return;

			// Marked as sent before the request goes out, so a later call never queues a second
			// one.
			_dataAlreadySent = true;

			GameMaster.Network.SendRequest(new ConsoleLogMemoryRequest(data));
		}

		/// <summary>
		/// Gives a pretty-printed preview of the payload SendData would build. Empty with no stored
		/// snapshot, null with no instance.
		/// </summary>
		public static string ShowDataToSend()
		{
			var stat = LastMemoryStats.Get();
			return stat == null ? string.Empty : PrepareJson(stat, true);
		}
		#endregion
		#region textures

		/// <summary>
		/// Adds every loaded Texture2D to the MB total. Textures of at least 1 MB are listed with
		/// the roots that reference them, largest first. In the editor, a listed texture with no
		/// references is saved as quality-50 JPG bytes under unknown/&lt;index&gt;.png.
		/// </summary>
		private static List<TextureStats> GetTextureStats(out float totalMemoryUsedMB)
		{
			var textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D));

			totalMemoryUsedMB = 0;
			var ret = new List<TextureStats>();

			// collect not-changing references
			var refs = CollectTextureReferences();

			for (int i = 0, len = textures.Length; i < len; i++)
			{
				var curr = textures[i] as Texture2D;
				if (curr == null)
					continue;

				var size = ResourceLoader.GetMemoryUsageBytes(curr);
				var sizeMb = size / (float)BYTES_TO_MB;
				totalMemoryUsedMB += sizeMb;

				if (size < MIN_TEXTURE_SIZE_TO_LOG_BYTES)
					continue;

				var stat = new TextureStats { N = curr.name, M = size, Refs = GetParents(refs, curr) };
				if (Application.isEditor)
				{
					if (stat.Refs == null || stat.Refs.Count == 0)
					{
						try
						{
							var t = curr.EncodeToJPG(50);
							FileStorage.Default.SaveFile($"unknown/{i}.png", t, 0, t.Length, null, false, false);
						}
						catch
						{
							Log.Message(MessageType.Debug, "cannot save texture to file: ", curr.name);
						}
					}
				}

				ret.Add(stat);

			}

			ret.Sort(TextureStatsComparer);
			return ret;
		}

		#region collect parents

		private static Dictionary<Texture, HashSet<Transform>> CollectTextureReferences()
		{
			// Returns null for the ProductionDevelopment server type, which leaves every texture's
			// Refs null.
			if (GameplaySettings.StoredServerType.Get() == ServerType.ProductionDevelopment)
				return null;

			var refs = new Dictionary<Texture, HashSet<Transform>>();

			try
			{
				// FindObjectsOfTypeAll also returns inactive objects and ones not in any scene.
				// Any exception is logged, and the partial map is returned.
				var objs = Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];
				if (objs == null)
					return refs;

				for (int j = 0, l = objs.Length; j < l; j++)
				{
					var go = objs[j];
					if (go == null)
						continue;
					var ui = go.GetComponent<UnityEngine.UI.Image>();
					if (ui != null)
					{
						AddToRefs(refs, ui.mainTexture, ui.transform);
					}

					var bg = go.GetComponent<SpriteRenderer>();
					if (bg != null)
					{
						if (bg.sprite != null)
							AddToRefs(refs, bg.sprite.texture, bg.transform);
					}

					var r = go.GetComponent<MeshRenderer>();
					if (r != null && r.sharedMaterial != null)
					{

						// The main material is checked first and then each shared material again;
						// the hash sets absorb the repeated transform.
						if (r.sharedMaterial.HasProperty("_MainTex"))
						{
							AddToRefs(refs, r.sharedMaterial.mainTexture, r.transform);
						}

						var count = r.sharedMaterials.Length;
						for (int i = 0; i < count; i++)
						{
							var m = r.sharedMaterials[i];
							if (m == null)
								continue;
							if (m.HasProperty("_MainTex"))
							{
								AddToRefs(refs, m.mainTexture, r.transform);
							}
						}
					}

					var tmp = go.GetComponent<TMPro.TextMeshProUGUI>();
					if (tmp != null && tmp.font != null)
					{
						// The font atlas and every fallback atlas are all attributed to the same
						// text transform.
						AddToRefs(refs, tmp.font.atlas, tmp.transform);
						if (tmp.font.fallbackFontAssets  == null)
							continue;

						for (int i = 0, len = tmp.font.fallbackFontAssets.Count; i < len; i++)
						{
							AddToRefs(refs, tmp.font.fallbackFontAssets[i].atlas, tmp.transform);
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Message(MessageType.Warning, "cannot generate texture references", e.Message);
			}

			return refs;
		}

		/// <summary>
		/// Null inputs are ignored. The set per texture keeps a transform from being added twice.
		/// </summary>
		private static void AddToRefs(Dictionary<Texture, HashSet<Transform>> refs, Texture texture, Transform texTransform)
		{
			if (refs == null || texture == null || texTransform == null)
				return;

			if (!refs.TryGetValue(texture, out HashSet<Transform> parents))
			{
				parents = new HashSet<Transform>();
				refs[texture] = parents;
			}

			parents.Add(texTransform);
		}

		private static SerializableHashSet<string> GetParents(Dictionary<Texture, HashSet<Transform>> refs, Texture texture)
		{
			if (refs == null || texture == null)
				return null;

			if (!refs.TryGetValue(texture, out var parents) || parents == null)
				return null;

			var ret = new SerializableHashSet<string>();
			foreach (var t in parents.Each())
			{
				ret.Add(GetParentWithInstance(t));
			}

			return ret;
		}

		/// <summary>
		/// Walks up to the root; top ends as the root's direct child. An Image under
		/// UUI/Panel/Button gives "UUI (&lt;id&gt;) -&gt; Panel", and any other root gives just
		/// "&lt;name&gt; (&lt;id&gt;)".
		/// </summary>
		private static string GetParentWithInstance(Transform t)
		{
			if (t == null)
				return string.Empty;

			Transform top = null;
			while (t.parent != null)
			{
				top = t;
				t = t.parent;
			}

			return t.name == "UUI"
				? $"{t.name} ({t.GetInstanceID()}) -> {(top != null ? top.name : string.Empty)}"
				: $"{t.name} ({t.GetInstanceID()})";
		}
		#endregion

		/// <summary>
		/// The arguments are swapped, so the sort is descending by size in bytes.
		/// </summary>
		private static int TextureStatsComparer(TextureStats t1, TextureStats t2) => t2.M.CompareTo(t1.M);
		#endregion

		#region detect last crash
		/// <summary>
		/// Only exceptions count. Marking the exit as clean means a handled exception is not later
		/// reported as an unexplained end.
		/// </summary>
		public static void HandleDebugLog(string message, string stackTrace, LogType type)
		{
			if (type != LogType.Exception)
				return;

			_exceptionOccured = true;
			ApplicationClosedProperly.Set(true); // we handled exception, so app was closed well.
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			// Losing focus marks the exit as clean, and regaining it marks it as not clean.
			ApplicationClosedProperly.Set(!focusStatus);
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			// A pause marks the exit as clean, and resuming marks it as not clean.
			ApplicationClosedProperly.Set(pauseStatus);
		}

		private void OnApplicationQuit()
		{
			ApplicationClosedProperly.Set(true);
		}
		#endregion
	}
}
