using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// The loader's guild pieces: banners (whole and as one small picture), the pictures of banner
	/// parts from their asset bundles, member rank badges, and country flags.
	/// </summary>
	public static partial class ResourceLoader
	{
		private static readonly Dictionary<FlagRegion, string[]> FlagsByRegion = new Dictionary<FlagRegion, string[]>
		{
			{ FlagRegion.Europe, new[] { "at", "be", "bg", "by", "ch", "cz", "de", "dk", "ee", "es", "fi", "fr", "gb", "gr", "hr", "hu", "ie", "is", "it", "lt", "lv", "nl", "no", "pl", "pt", "ro", "rs", "ru", "se", "si", "sk", "ua" } },
			{ FlagRegion.Asia, new[] { "ae", "cn", "hk", "id", "il", "in", "jp", "kr", "kz", "my", "ph", "sa", "sg", "th", "tr", "tw", "vn" } },
			{ FlagRegion.Africa, new[] { "dz", "eg", "gh", "ke", "ma", "ng", "tn", "za" } },
			{ FlagRegion.NorthAmerica, new[] { "ca", "cr", "cu", "mx", "pa", "us" } },
			{ FlagRegion.SouthAmerica, new[] { "ar", "bo", "br", "cl", "co", "ec", "pe", "py", "uy", "ve" } },
			{ FlagRegion.Oceania, new[] { "au", "fj", "nz", "pg" } },
			{ FlagRegion.Other, new[] { "eu", "un" } }
		};

		/// <summary>A guild banner shown as one picture, under the parent.</summary>
		public static QLGuildBannerAvatarBehaviour CreateBannerAvatar(Transform parent)
		{
			var avatar = CreateGuildObject<QLGuildBannerAvatarBehaviour>(parent, "GuildBannerAvatar");
			avatar.gameObject.AddComponent<RawImage>();
			return avatar;
		}

		/// <summary>A guild banner built of its part layers, from its prefab, under the parent; null without the prefab.</summary>
		public static GuildBannerBehaviour CreateBanner(Transform parent)
		{
			var banner = LoadTemplateItem(Load<GameObject>("UUI/Guild/GuildBanner"), parent, true);
			return banner == null ? null : banner.GetComponent<GuildBannerBehaviour>();
		}

		/// <summary>
		/// The pictures of one banner part from its asset bundle; the callback gets an empty list
		/// when the bundle cannot be had.
		/// </summary>
		public static void LoadGuildBannerSprites(int bundleId, Action<List<TextureGraphic>> onLoaded)
		{
			if (onLoaded == null)
			{
				return;
			}

			GameMaster.Resources.GetAssetBundle(bundleId, (info, release) =>
			{
				var graphics = new List<TextureGraphic>();
				if (info != null && info.Texture != null)
				{
					graphics.Add(new TextureGraphic { Name = info.Texture.name, Texture2D = info.Texture });
				}

				onLoaded(graphics);
				if (release != null)
				{
					release();
				}
			});
		}

		/// <summary>The flag names (lower-case country codes) of a region.</summary>
		public static HashSet<string> LoadFlags(FlagRegion region)
		{
			string[] codes;
			return FlagsByRegion.TryGetValue(region, out codes) ? new HashSet<string>(codes) : new HashSet<string>();
		}

		/// <summary>The rank badge of a guild member (Resources/GuildRanks/owner …); null for no rank.</summary>
		public static Texture GetGuildRankImage(GuildRankType rank)
		{
			if (rank == GuildRankType.None || rank >= GuildRankType.COUNT)
			{
				return null;
			}

			return Resources.Load<Texture>("GuildRanks/" + rank.ToString().ToLowerInvariant());
		}

		/// <summary>Puts a country's flag (Resources/Flags/CODE) on the image; an unknown code clears it.</summary>
		public static void LoadFlag(string countryCode, RawImage image)
		{
			if (image == null)
			{
				return;
			}

			image.texture = string.IsNullOrEmpty(countryCode)
				? null
				: Resources.Load<Texture2D>("Flags/" + countryCode.ToLowerInvariant());
		}

		private static T CreateGuildObject<T>(Transform parent, string name) where T : Component
		{
			var gameObject = new GameObject(name);
			gameObject.AddComponent<RectTransform>();
			if (parent != null)
			{
				gameObject.transform.SetParent(parent, false);
				gameObject.layer = parent.gameObject.layer;
			}

			return gameObject.AddComponent<T>();
		}
	}
}
