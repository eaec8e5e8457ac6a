using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Makes the rendered picture of a guild banner (its parts' pictures drawn in order and tinted
	/// with the banner colours) through the generator on the scene, and keeps the pictures made
	/// in a cache keyed by templates and size, so each banner is drawn once.
	/// </summary>
	public class GuildBannerGetter
	{
		public const int SIZE_SMALL = 64;
		public const int SIZE_NORMAL = 128;

		private static GuildBannerGetter _instance;

		public static GuildBannerGetter Instance => _instance ?? (_instance = new GuildBannerGetter());

		/// <summary>Set by the banner generator on the scene; without it no banner is drawn.</summary>
		public RenderBannerDelegate BannerGeneratorDelegate;

		private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
		private readonly Dictionary<string, WeakReference> _weakCache = new Dictionary<string, WeakReference>();
		private readonly Dictionary<string, List<Action<Texture2D>>> _waiting = new Dictionary<string, List<Action<Texture2D>>>();

		public int CachedCount => _cache.Count;

		public static string CacheKey(List<int> templateIds, bool small)
		{
			return (small ? "s:" : "n:") + (templateIds == null ? string.Empty : string.Join(",", templateIds));
		}

		/// <summary>
		/// Calls back with the banner picture, from the cache or once drawn; null when the banner
		/// has no parts or no generator is there. Asks for the same banner at once share one drawing.
		/// </summary>
		public void GetBanner(List<int> templateIds, bool small, Action<Texture2D> onReady)
		{
			string key = CacheKey(templateIds, small);
			Texture2D cached;
			if (TryGetCached(key, out cached))
			{
				onReady?.Invoke(cached);
				return;
			}

			if (templateIds == null || templateIds.Count == 0 || BannerGeneratorDelegate == null)
			{
				onReady?.Invoke(null);
				return;
			}

			List<Action<Texture2D>> waiting;
			if (_waiting.TryGetValue(key, out waiting))
			{
				waiting.Add(onReady);
				return;
			}

			_waiting[key] = new List<Action<Texture2D>> { onReady };
			LoadParts(templateIds, graphics =>
			{
				var settings = new CustomRenderSettings
				{
					Size = small ? SIZE_SMALL : SIZE_NORMAL,
					Colors = Guild.GetBannerColorsFromTemplates(templateIds)
				};
				BannerGeneratorDelegate(settings, graphics, texture => Finish(key, texture));
			});
		}

		/// <summary>Loads the pictures of every drawn part; the callback gets them all together.</summary>
		private static void LoadParts(List<int> templateIds, Action<List<TextureGraphic>> onLoaded)
		{
			var bundles = new List<int>();
			for (int i = 0; i < templateIds.Count; i++)
			{
				GearItem.BannerPart part;
				int bundle = Guild.GetBannerBundleFromTemplate(templateIds[i], out part);
				if (part != GearItem.BannerPart.Unknown && bundle > 0)
				{
					bundles.Add(bundle);
				}
			}

			var graphics = new List<TextureGraphic>();
			int left = bundles.Count;
			if (left == 0)
			{
				onLoaded(graphics);
				return;
			}

			for (int i = 0; i < bundles.Count; i++)
			{
				ResourceLoader.LoadGuildBannerSprites(bundles[i], loaded =>
				{
					if (loaded != null)
					{
						graphics.AddRange(loaded);
					}

					if (--left == 0)
					{
						onLoaded(graphics);
					}
				});
			}
		}

		private void Finish(string key, Texture2D texture)
		{
			if (texture != null && GameMaster.Flags.UseGuildBannerCache)
			{
				_cache[key] = texture;
			}

			if (texture != null && GameMaster.Flags.UseWeakGuildBannerCache)
			{
				_weakCache[key] = new WeakReference(texture);
			}

			List<Action<Texture2D>> waiting;
			if (!_waiting.TryGetValue(key, out waiting))
			{
				return;
			}

			_waiting.Remove(key);
			for (int i = 0; i < waiting.Count; i++)
			{
				waiting[i]?.Invoke(texture);
			}
		}

		private bool TryGetCached(string key, out Texture2D texture)
		{
			if (_cache.TryGetValue(key, out texture) && texture != null)
			{
				return true;
			}

			WeakReference weak;
			if (_weakCache.TryGetValue(key, out weak))
			{
				texture = weak.Target as Texture2D;
				if (texture != null)
				{
					return true;
				}

				_weakCache.Remove(key);
			}

			texture = null;
			return false;
		}

		/// <summary>Forgets every picture made, e.g. after a banner was changed.</summary>
		public void CleanCache()
		{
			_cache.Clear();
			_weakCache.Clear();
		}
	}
}
