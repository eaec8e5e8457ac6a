using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The sprites of item, spin and chest icons kept by graphics id, so an icon shown again needs
	/// no new load. Its size is the memory of the sprites' textures; above
	/// <see cref="GetMaxCacheSize"/> the loader empties it.
	/// </summary>
	public class SpriteCache
	{
		private const long MaxCacheSizeBytes = 64L * 1024 * 1024;

		private readonly Dictionary<int, Sprite> _sprites = new Dictionary<int, Sprite>();

		/// <summary>The bytes the cached sprites (and the cached PNG files) may take at most.</summary>
		public static long GetMaxCacheSize()
		{
			return MaxCacheSizeBytes;
		}

		public bool TryGet(int graphicsId, out Sprite sprite)
		{
			return _sprites.TryGetValue(graphicsId, out sprite) && sprite != null;
		}

		public void Add(int graphicsId, Sprite sprite)
		{
			if (sprite != null)
				_sprites[graphicsId] = sprite;
		}

		/// <summary>The memory of the distinct textures behind the cached sprites.</summary>
		public long CurrentCacheSizeBytes()
		{
			long bytes = 0;
			var counted = new HashSet<Texture2D>();
			foreach (var sprite in _sprites.Values)
			{
				if (sprite == null || sprite.texture == null || !counted.Add(sprite.texture))
					continue;
				bytes += ResourceLoader.GetMemoryUsageBytes(sprite.texture);
			}
			return bytes;
		}

		/// <summary>Forgets every sprite, whatever the size.</summary>
		public void ForceClearAll()
		{
			_sprites.Clear();
		}

		/// <summary>Forgets every sprite when the cache is above its limit; true when it did.</summary>
		public bool ClearIfOverLimit()
		{
			if (CurrentCacheSizeBytes() <= GetMaxCacheSize())
				return false;
			ForceClearAll();
			return true;
		}
	}
}
