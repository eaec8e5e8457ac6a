/*
 * Produces portrait textures for heroes, keyed by a hash of their body parts and colour indices. A
 * request first gets the default avatar. The hero's look is then read from HeroAvatars, a
 * HeroProfile or a download, and turned into a Config. Lookup tries the in-memory cache, then weak
 * references, then a PNG on disk. If the file is absent, the avatar is generated, saved, cached
 * and handed to every callback waiting on that hash. The caches and pending callbacks live on the
 * Instance set in Awake, so requests made before Awake only log a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using UnityEngine;

namespace Questland
{
	public class HeroAvatarGetter : MonoBehaviour
	{
		/// <summary>
		/// Describes one avatar look. Both the cache hash and the disk file name come from Body and
		/// the colour indices, while Gender only picks the element textures used for generation.
		/// </summary>
		public class Config
		{
			public int ID;

			public Dictionary<HeroBody.Element, int> Body;

			public int HairColorIndex;

			public int BodyColorIndex;

			public HeroCharacteristics.Gender Gender;
		}

		[HideInInspector]
		public bool LogEnabled = true;

		private const int LOW_EFFICIENCY_CACHE_SIZE = 50;

		private const int HIGH_EFFICIENCY_CACHE_SIZE = 100;

		/// <summary>
		/// Strong cache keyed by GetHashCodeOfRequestedAvatar. It must stay in step with
		/// _cachedIdsQueue, which orders the same keys from newest (first) to oldest (last) for
		/// eviction.
		/// </summary>
		private readonly Dictionary<long, Texture2D> _cachedAvatars = new Dictionary<long, Texture2D>();

		private readonly LinkedList<long> _cachedIdsQueue = new LinkedList<long>();

		/// <summary>
		/// Holds weak references to cached textures, and is filled only when
		/// GameMaster.Flags.UseWeakAvatarCache is set. Eviction and CleanCache leave these entries
		/// alone, so an evicted texture can still be found while it is alive.
		/// </summary>
		private readonly Dictionary<long, WeakReference> _references = new Dictionary<long, WeakReference>();

		/// <summary>
		/// Callbacks waiting for a texture being generated, grouped per avatar hash and then per
		/// requester. Repeated requests from one requester are combined into a single multicast
		/// delegate.
		/// </summary>
		private readonly Dictionary<long, Dictionary<object, Action<Texture2D>>> _onTextureDownloadedAction = new Dictionary<long, Dictionary<object, Action<Texture2D>>>();

		[SerializeField]
		private Texture2D[] _maleElements;

		[SerializeField]
		private Texture2D[] _femaleElements;

		[SerializeField]
		private Texture2D _defaultHeroAvatar;

		/// <summary>
		/// Counts textures decoded from disk since the last ResourceLoader.Clean triggered by
		/// GetMaxTexturesBeforeClear.
		/// </summary>
		private int _texturesCreated;

		private const string AVATAR_NEW_VERSION_FILE_PREFIX = "avatar_";

		/// <summary>
		/// Hashes whose generation already finished this session, whether or not it produced a
		/// texture. The set is static, so it outlives the Instance.
		/// </summary>
		private static readonly HashSet<long> AlreadyRequestedHashes = new HashSet<long>();

		private const string AVATAR_DIR = "avatars_v3";

		public static HeroAvatarGetter Instance
		{
			get;
			private set;
		}

		public static int CachedAvatarsCount
		{
			get
			{
				if (Instance == null)
				{
					return 0;
				}
				return Instance._cachedAvatars.Count;
			}
		}

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Only High memory efficiency gets 100 entries; Low, Medium and any other value get 50.
		/// </summary>
		private static int MaximumNumberOfCachedTextures
		{
			get
			{
				switch (Device.GetMemoryEfficiency())
				{
				case Device.MemoryEfficiency.Low:
				case Device.MemoryEfficiency.Medium:
				default:
					return LOW_EFFICIENCY_CACHE_SIZE;
				case Device.MemoryEfficiency.High:
					return HIGH_EFFICIENCY_CACHE_SIZE;
				}
			}
		}

		/// <summary>
		/// Builds the relative PNG path. The MD5 strings of the bundles behind each body part's
		/// graphics are concatenated, then the hair and body colour indices are appended, and the
		/// whole string is hashed with MD5. Parts without bundle info or MD5 are skipped with a
		/// warning, so the name changes whenever a bundle's MD5 changes.
		/// </summary>
		private static string GetAvatarFileNameBasedOnBodyElements(Config config)
		{
			List<BodyPartGraphicInfo> partGraphicInfos = new List<BodyPartGraphicInfo>();
			foreach (HeroBody.Element element in Enum.GetValues(typeof(HeroBody.Element)))
			{
				int partId;
				// A missing element leaves partId at 0, which is then looked up like any other ID.
				config.Body.TryGetValue(element, out partId);
				BodyPart bodyPartByID = GameMaster.World.BarberShop.GetBodyPartByID(partId);
				if (bodyPartByID != null)
				{
					partGraphicInfos.AddRange(bodyPartByID.GetBodyPartGraphicInfo());
				}
			}
			StringBuilder stringBuilder = new StringBuilder("avatar_");
			for (int i = 0; i < partGraphicInfos.Count; i++)
			{
				AssetBundleInfo assetBundleInfo = GameMaster.Resources.GetAssetBundleInfo(partGraphicInfos[i].GraphicID);
				if (assetBundleInfo == null)
				{
					GLog.Warning("cannot get bundle info for body part", partGraphicInfos[i].Name);
					continue;
				}
				string md5String = assetBundleInfo.MD5Fragment.MD5String;
				if (string.IsNullOrEmpty(md5String))
				{
					GLog.Warning("cannot get bundle md5 for body part", partGraphicInfos[i].Name);
				}
				else
				{
					stringBuilder.Append(md5String);
				}
			}
			stringBuilder.Append(config.HairColorIndex);
			stringBuilder.Append(config.BodyColorIndex);
			return $"avatars_v3{Path.DirectorySeparatorChar}avatar_{Crypto.GenerateMD5(stringBuilder.ToString())}.png";
		}

		/// <summary>
		/// Returns 0 for hero ID 0, and also when neither HeroAvatars nor the hero profiles know
		/// the ID, because a null Config hashes to 0. Unlike GetAvatar, it never downloads.
		/// </summary>
		public static long GetAvatarHash(int heroId)
		{
			if (heroId == 0)
			{
				return 0L;
			}
			HeroAvatar heroAvatar = HeroAvatars.Get(heroId);
			Config config = null;
			if (heroAvatar != null)
			{
				config = new Config
				{
					ID = heroAvatar.ID,
					Gender = heroAvatar.Gender,
					Body = heroAvatar.GetBodyElements(),
					HairColorIndex = heroAvatar.HairColorIndex,
					BodyColorIndex = heroAvatar.SkinColorIndex
				};
			}
			else
			{
				HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(heroId);
				if (profile != null)
				{
					config = new Config
					{
						ID = (int)profile.ID,
						Gender = profile.Gender,
						Body = profile.GetBodyElements(),
						HairColorIndex = profile.Data.HairColor,
						BodyColorIndex = profile.Data.BodyColor
					};
				}
			}
			return GetHashCodeOfRequestedAvatar(config);
		}

		/// <summary>
		/// onLoad gets the default avatar synchronously and may be called again later with the real
		/// texture. Calls with a null requester or callback do nothing.
		/// </summary>
		public static void GetAvatar(long heroId, Action<Texture2D> onLoad, object unityRequester)
		{
			HeroBodiesManager.Instance.Initialize();
			if (Instance == null)
			{
				Log.Message(MessageType.Warning, "Could not get avatar: HeroAvatarGetter does not exists (yet?)");
			}
			else if (unityRequester != null && onLoad != null)
			{
				GetAvatarFromNewSystem(heroId, onLoad, unityRequester);
			}
		}

		private static void GetAvatarFromNewSystem(long heroId, Action<Texture2D> onLoad, object unityRequester)
		{
			if (Instance == null)
			{
				Log.Message(MessageType.Warning, "Could not get avatar: HeroAvatarGetter does not exists (yet?)");
				return;
			}
			if (unityRequester == null || onLoad == null)
			{
				return;
			}
			// The placeholder is delivered before any lookup, so the caller has something to show
			// even if generation later fails.
			onLoad(Instance._defaultHeroAvatar);
			HeroAvatar heroAvatar = HeroAvatars.Get((int)heroId);
			if (heroAvatar != null)
			{
				GenerateAvatarFromHeroAvatars((int)heroId, heroAvatar, onLoad, unityRequester);
				return;
			}
			HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(heroId);
			if (profile != null)
			{
				GenerateAvatarFromHeroProfile((int)heroId, profile, onLoad, unityRequester);
			}
			else
			{
				// Neither local source knows the hero, so the avatar data is fetched and
				// generation continues in the callback. A null result is logged and dropped by
				// GenerateAvatarFromHeroAvatars.
				Di.Resolve<HeroAvatars>().GetOrDownload((int)heroId, delegate(HeroAvatar avatarInfo)
				{
					GenerateAvatarFromHeroAvatars((int)heroId, avatarInfo, onLoad, unityRequester);
				});
			}
		}

		private static void GenerateAvatarFromHeroAvatars(int heroID, HeroAvatar avatarInfo, Action<Texture2D> onLoad, object unityRequester)
		{
			if (avatarInfo == null)
			{
				Log.Message(MessageType.Warning, "Can't generate avatar, HeroAvatar object is null, heroId: ", heroID);
				return;
			}
			Config config = new Config
			{
				ID = avatarInfo.ID,
				Gender = avatarInfo.Gender,
				Body = avatarInfo.GetBodyElements(),
				HairColorIndex = avatarInfo.HairColorIndex,
				BodyColorIndex = avatarInfo.SkinColorIndex
			};
			GetTextureInternal(unityRequester, config, onLoad);
		}

		private static void GenerateAvatarFromHeroProfile(int heroID, HeroProfile profile, Action<Texture2D> onLoad, object unityRequester)
		{
			if (profile == null)
			{
				Log.Message(MessageType.Warning, "Can't generate avatar, HeroProfile is null, heroId: ", heroID);
				return;
			}
			Config config = new Config
			{
				ID = (int)profile.ID,
				Gender = profile.Gender,
				Body = profile.GetBodyElements(),
				HairColorIndex = profile.Data.HairColor,
				BodyColorIndex = profile.Data.BodyColor
			};
			GetTextureInternal(unityRequester, config, onLoad);
		}

		/// <summary>
		/// The wrapper drops null textures, so null results reported by OnTextureLoadFailedFromDisk
		/// never reach onLoad, and the caller keeps the placeholder.
		/// </summary>
		private static void GetTextureInternal(object unityRequester, Config config, Action<Texture2D> onLoad)
		{
			Instance.GetTextureFromCacheByNewSystem(config, delegate(Texture2D texture)
			{
				if (unityRequester != null && !(texture == null))
				{
					onLoad(texture);
				}
			}, unityRequester);
		}

		private void GetTextureFromCacheByNewSystem(Config config, Action<Texture2D> onLoaded, object requester)
		{
			Texture2D tex;
			if (onLoaded != null && config != null)
			{
				long hashCode = GetHashCodeOfRequestedAvatar(config);
				_cachedAvatars.TryGetValue(hashCode, out tex);
				// The weak cache is checked only after a strong-cache miss with the flag on. Dead
				// or emptied references are removed so later lookups skip them.
				if (tex == null && GameMaster.Flags.UseWeakAvatarCache && _references.TryGetValue(hashCode, out WeakReference weakReference))
				{
					if (weakReference == null || !weakReference.IsAlive)
					{
						_references.Remove(hashCode);
					}
					else
					{
						tex = (weakReference.Target as Texture2D);
						if (tex == null)
						{
							_references.Remove(hashCode);
						}
					}
				}
				if (tex != null)
				{
					onLoaded(tex);
					return;
				}
				// Missing file bytes mean the avatar was never saved, so it is generated instead.
				// If LoadImage fails to decode, onLoaded is not called.
				FileStorage.Default.LoadFileAsync(GetAvatarFileNameBasedOnBodyElements(config), delegate(byte[] fileBytes)
				{
					if (fileBytes == null)
					{
						OnTextureLoadFailedFromDisk(config, onLoaded, requester);
					}
					else
					{
						tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
						// Every decoded file counts toward a resource clean. With Low or Medium
						// efficiency, the 11th texture resets the counter and calls
						// ResourceLoader.Clean.
						if (++_texturesCreated > GetMaxTexturesBeforeClear())
						{
							_texturesCreated = 0;
							ResourceLoader.Clean(null, false, false);
						}
						if (ImageConversion.LoadImage(tex, fileBytes))
						{
							Cache(tex, hashCode, delegate
							{
								onLoaded(tex);
							});
						}
					}
				}, true, delegate(Exception e)
				{
					GLog.Error("cannot load hero avatar file", e.Message);
				}, true);
			}
		}

		/// <summary>
		/// Folds the nine body element IDs and both colour indices into an int using
		/// multiply-by-397 steps. Overflow wraps in C#'s default unchecked context, so the long
		/// result stays in int range. Missing elements count as 0, and a null config gives 0.
		/// </summary>
		private static long GetHashCodeOfRequestedAvatar(Config config)
		{
			if (config == null)
			{
				return 0L;
			}
			int hash = 27;
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Nose).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Eyes).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Hair).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.FacialHair).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.FaceSpecial).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Ears).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Mouth).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Eyebrows).GetHashCode();
			hash = hash * 397 + GetBodyElemenetIndex(config.Body, HeroBody.Element.Body).GetHashCode();
			hash = hash * 397 + config.BodyColorIndex;
			return hash * 397 + config.HairColorIndex;
		}

		private static int GetBodyElemenetIndex(Dictionary<HeroBody.Element, int> bodyElements, HeroBody.Element type)
		{
			bodyElements.TryGetValue(type, out int value);
			return value;
		}

		/// <summary>
		/// High allows 30 decoded textures between cleans; Medium and every other level allow 10.
		/// </summary>
		private static int GetMaxTexturesBeforeClear()
		{
			switch (Device.GetMemoryEfficiency())
			{
			case Device.MemoryEfficiency.High:
				return 30;
			case Device.MemoryEfficiency.Medium:
				return 10;
			default:
				return 10;
			}
		}

		private void LogInfo(params object[] message)
		{
			if (LogEnabled)
			{
				Log.Message(MessageType.Info, message);
			}
		}

		/// <summary>
		/// Adds the texture at the newest end, and onFinish runs on every path. An existing key
		/// returns early, keeping the old texture and its queue position. Going over the limit
		/// evicts half the limit from the oldest end: with a limit of 50, the 51st entry removes
		/// 25, leaving 26.
		/// </summary>
		private void Cache(Texture2D texture, long hashCode, Action onFinish)
		{
			if (GameMaster.Flags.UseWeakAvatarCache)
			{
				_references[hashCode] = new WeakReference(texture);
			}
			if (_cachedAvatars.ContainsKey(hashCode))
			{
				onFinish();
				return;
			}
			_cachedAvatars[hashCode] = texture;
			_cachedIdsQueue.AddFirst(hashCode);
			if (_cachedAvatars.Count > MaximumNumberOfCachedTextures)
			{
				for (int i = 0; i < MaximumNumberOfCachedTextures / 2; i++)
				{
					long oldestHash = _cachedIdsQueue.Last.Value;
					_cachedIdsQueue.RemoveLast();
					_cachedAvatars.Remove(oldestHash);
				}
				LogInfo(" -- CLEARING CACHED AVATARS --");
				ResourceLoader.Clean(null, false, false);
			}
			onFinish();
		}

		/// <summary>
		/// Clears only the strong cache and its order. Weak references, pending callbacks and
		/// AlreadyRequestedHashes remain.
		/// </summary>
		public void CleanCache()
		{
			_cachedIdsQueue.Clear();
			_cachedAvatars.Clear();
			LogInfo(" -- CLEARING CACHED AVATARS --");
		}

		/// <summary>
		/// Called when no saved file exists. A hash already finished this session gets null
		/// immediately. A hash still in progress just queues the callback under its requester.
		/// Otherwise an entry is created and AvatarsManager builds the avatar from the
		/// gender-specific element textures.
		/// </summary>
		private void OnTextureLoadFailedFromDisk(Config config, Action<Texture2D> onAvatarGenerated, object requester)
		{
			LogInfo("-- Avatar Generation request --");
			if (onAvatarGenerated == null)
			{
				Log.Message(MessageType.Warning, "On Generated Avatar Action is null");
				return;
			}
			long hashCodeOfRequestedAvatar = GetHashCodeOfRequestedAvatar(config);
			if (AlreadyRequestedHashes.Contains(hashCodeOfRequestedAvatar))
			{
				onAvatarGenerated(null);
				LogInfo("-- Avatar should be already generated cannot request same download twice in one session --");
				return;
			}
			if (_onTextureDownloadedAction.TryGetValue(hashCodeOfRequestedAvatar, out Dictionary<object, Action<Texture2D>> callbacksByRequester))
			{
				if (callbacksByRequester.TryGetValue(requester, out Action<Texture2D> existingCallbacks))
				{
					callbacksByRequester[requester] = existingCallbacks + onAvatarGenerated;
				}
				else
				{
					callbacksByRequester[requester] = onAvatarGenerated;
				}
				LogInfo("-- Avatar is already requested adding delegate ( total delegates count: ", callbacksByRequester.Count, ") --");
			}
			else
			{
				LogInfo("-- Not generated yet, avatar generation started --");
				_onTextureDownloadedAction[hashCodeOfRequestedAvatar] = new Dictionary<object, Action<Texture2D>>();
				_onTextureDownloadedAction[hashCodeOfRequestedAvatar][requester] = onAvatarGenerated;
				Texture2D[] elements = (config.Gender == HeroCharacteristics.Gender.Female) ? _femaleElements : _maleElements;
				AvatarsManager.GetAvatarForProfile(config, delegate(Texture2D avatar)
				{
					// The hash is marked before the result is checked, so a failed generation is
					// not retried this session.
					AlreadyRequestedHashes.Add(hashCodeOfRequestedAvatar);
					if (!(avatar == null))
					{
						// SaveAvatar removes the hash from the strong cache before Cache runs, so
						// Cache stores this new texture instead of returning early on an old one.
						string avatarFileNameBasedOnBodyElements = GetAvatarFileNameBasedOnBodyElements(config);
						SaveAvatar(avatarFileNameBasedOnBodyElements, hashCodeOfRequestedAvatar, avatar);
						Cache(avatar, hashCodeOfRequestedAvatar, delegate
						{
							// Every requester waiting on this hash, the first one included, is
							// notified, and then the entry is removed.
							if (_onTextureDownloadedAction.TryGetValue(hashCodeOfRequestedAvatar, out Dictionary<object, Action<Texture2D>> waitingCallbacks))
							{
								foreach (KeyValuePair<object, Action<Texture2D>> item in waitingCallbacks)
								{
									item.Value(avatar);
								}
							}
							_onTextureDownloadedAction.Remove(hashCodeOfRequestedAvatar);
						});
					}
					else
					{
						// Only this call's callback receives null; callbacks queued by other
						// requesters are not invoked here.
						onAvatarGenerated(null);
						LogInfo("-- Downloaded avatar is missing (", config.ID, ") --");
					}
				}, elements);
			}
		}

		/// <summary>
		/// Encodes the texture to PNG and writes it asynchronously. Save errors whose message
		/// contains "Disk full" are not logged.
		/// </summary>
		private static void SaveAvatar(string fileName, long hash, Texture2D avatar)
		{
			if (avatar == null)
			{
				GLog.Error("Requested avatar to save is null: " + fileName);
				return;
			}
			Instance._cachedIdsQueue.Remove(hash);
			Instance._cachedAvatars.Remove(hash);
			FileStorage.Default.SaveFileAsync(fileName, ImageConversion.EncodeToPNG(avatar), null, null, true, true, delegate(Exception e)
			{
				if (!e.Message.Contains("Disk full"))
				{
					GLog.Error("cannot save our avatar file", e.Message);
				}
			});
		}

		/// <summary>
		/// Removes every callback this requester queued under the given key; other requesters
		/// waiting on it are unaffected.
		/// </summary>
		public void CancelRequest(long heroID, object requester)
		{
			if (_onTextureDownloadedAction.TryGetValue(heroID, out Dictionary<object, Action<Texture2D>> callbacksByRequester))
			{
				callbacksByRequester.Remove(requester);
			}
		}
	}
}
