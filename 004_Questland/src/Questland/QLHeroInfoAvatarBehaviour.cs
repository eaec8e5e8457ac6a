/*
 * Shows a hero's avatar texture in a RawImage, with a default texture as fallback, and optionally
 * a small guild banner beside it. SetupAvatar records the hero ID and avatar hash, cancels any
 * earlier request made for this component and asks HeroAvatarGetter for the texture
 * asynchronously. The callback drops the result if the component was destroyed meanwhile. OnEnable
 * reruns setup with the stored ID, and OnDisable cancels the request and clears the hash so the
 * next enable requests again. The nested AvatarConfig creates the avatar lazily under a parent,
 * applies frame and button settings, and fetches the hero profile to build the banner when guild
 * banners are flagged on.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLHeroInfoAvatarBehaviour : MonoBehaviour
	{
		[SerializeField]
		private Transform _bannerParent;
		[SerializeField]
		private RawImage _rawImage;
		[SerializeField]
		private Texture2D _defaultAvatar;

		public GameObject Frame;
		public Button      Button;

		private QLGuildBannerAvatarBehaviour _bannerSmall;

		private int  _heroID;
		private long _avatarHash;

		public void OnEnable()
		{
			SetupAvatar(_heroID);
		}

		public void OnDisable()
		{
			HeroAvatarGetter.Instance.CancelRequest(_heroID, this);
			_avatarHash = 0;
		}

		public void SetupAvatar(int heroID)
		{
			var hash = HeroAvatarGetter.GetAvatarHash(heroID);
			// Because OnDisable zeroes _avatarHash, a later OnEnable for the same hero skips this
			// return and requests again; heroID 0 returns here only if the current ID is also 0.
			if ((hash != 0 && _avatarHash == hash) || (heroID == 0 && _heroID == 0))
			{
				// do nothing
				return;
			}

			// The cancel is keyed by the previous ID, so it must run before _heroID is
			// overwritten.
			HeroAvatarGetter.Instance.CancelRequest(_heroID, this);

			_heroID     = heroID;
			_avatarHash = hash;

			// Reset first so the previous hero's texture is not shown while the new one loads or
			// if none exists.
			_rawImage.texture = _defaultAvatar;

			if (_heroID == 0)
			{
				// default avatar should be already set, do nothing
				return;
			}

			HeroAvatarGetter.GetAvatar(_heroID, texture =>
			{
				// The request can finish after this component was destroyed.
				if (this == null || this.Destroyed() || transform == null || transform.Destroyed())
				{
					return;
				}

				// The lambda captures the heroID argument, so the hash is read for the hero that
				// was requested, letting a repeat SetupAvatar for it take the early return.
				if (_avatarHash == 0)
				{
					_avatarHash = HeroAvatarGetter.GetAvatarHash(heroID);
				}

				if (texture == null)
				{
					// if there is no avatar on server, do not change default avatar
					return;
				}

				_rawImage.texture = texture;
				_rawImage.enabled = true;
			}, this);
		}

		/// <summary>
		/// Passed as the callback to HeroProfiles.Get from AvatarConfig.SetupAvatar; the banner is
		/// created once and reused.
		/// </summary>
		private void SetupGuildBanner(HeroProfile profile)
		{
			if (_heroID == 0)
			{
				return;
			}

			if (profile == null || profile.GuildID == 0)
			{
				// no guild -> no banner
				return;
			}

			if (_bannerSmall == null)
			{
				_bannerSmall = ResourceLoader.CreateBannerAvatar(_bannerParent);
			}

			// Hidden until the guild data arrives, so a banner left from another hero is not
			// shown.
			_bannerSmall.gameObject.Deactivate();

			Guilds guilds = null;
			Di.TryResolve(ref guilds);

			guilds.GetGuild(profile.GuildID, guild =>
			{
				if (this == null || this.Destroyed())
				{
					return;
				}

				if (guild == null)
				{
					Log.Message(MessageType.Warning, "Can't create guild banner: " + profile.GuildID);
					return;
				}

				_bannerSmall.Setup(guild, false);
				_bannerSmall.gameObject.Activate();
			});
		}

		public void ShowHero()
		{
			if (_heroID > 0)
			{
				GameMaster.World.HeroProfiles.Show(_heroID);
			}
		}

		public void SetupColor(Color color)
		{
			_rawImage.color = color;
		}

		[Serializable]
		public class AvatarConfig
		{
			public Transform Parent;

			[NonSerialized]
			private QLHeroInfoAvatarBehaviour _created;

			public Vector2 LocalPosition = Vector2.zero;
			public Vector2 BannerPosition = Vector2.zero;
			public int Size = 100;
			public bool ShowFrame = true;
			public bool Interactive = true;

			/// <summary>
			/// Runs its body only once per config, and not at all while Parent is null.
			/// </summary>
			private void Create()
			{
				if (_created != null || Parent == null)
				{
					return;
				}

				_created = ResourceLoader.CreateHeroAvatar(Parent, LocalPosition, Size);

				if (_created != null && _created.Frame != null)
				{
					if (_created.Frame != null)
					{
						_created.Frame.ChangeActive(ShowFrame);
					}

					if (_created.Button != null)
					{
						_created.Button.enabled = Interactive;
					}
				}
			}

			public void SetupAvatar(int heroID)
			{
				Create();
				if (_created != null)
				{
					_created.SetupAvatar(heroID);

					if (GameMaster.Flags.GuildBanners)
					{
						// Set on each call so the configured banner offset applies even to an
						// avatar created earlier.
						_created._bannerParent.localPosition = BannerPosition;
						GameMaster.World.HeroProfiles.Get(heroID, _created.SetupGuildBanner, false);
					}
				}
			}

			public void ChangeActive(bool active)
			{
				Create();

				if (_created != null)
				{
					_created.gameObject.ChangeActive(active);
				}
			}
		}
	}
}
