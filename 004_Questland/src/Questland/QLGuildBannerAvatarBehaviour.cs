using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// A guild's banner as one small picture (next to names, in lists and on the world screen),
	/// drawn by the banner getter.
	/// </summary>
	public class QLGuildBannerAvatarBehaviour : MonoBehaviour
	{
		[SerializeField] private RawImage _image;

		private string _requestedKey;

		/// <summary>The guild whose banner is shown (or being drawn).</summary>
		public int GuildID { get; private set; }

		/// <param name="onSpriteLoaded">Called with the image once the picture is on it.</param>
		public void Setup(Guild guild, bool useSmallBanner = false, Action<RawImage> onSpriteLoaded = null)
		{
			if (_image == null)
			{
				_image = GetComponent<RawImage>();
			}

			if (guild == null || guild.BannerTemplateIDs.Count == 0)
			{
				GuildID = 0;
				_requestedKey = null;
				if (_image != null)
				{
					_image.enabled = false;
				}

				return;
			}

			GuildID = guild.ID;
			var templates = guild.BannerTemplateIDs;
			string key = GuildBannerGetter.CacheKey(templates, useSmallBanner);
			_requestedKey = key;
			GuildBannerGetter.Instance.GetBanner(templates, useSmallBanner, texture =>
			{
				// A later Setup wins over an earlier one still drawing.
				if (this == null || _requestedKey != key || _image == null)
				{
					return;
				}

				_image.texture = texture;
				_image.enabled = texture != null;
				onSpriteLoaded?.Invoke(_image);
			});
		}
	}
}
