using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// Receives a loaded resource and the action that releases it; each receiver calls the
	/// release action once when it no longer needs the resource.
	/// </summary>
	public delegate void LoadAssetDelegate(ResourceInfo resource, Action release);

	/// <summary>
	/// A loaded graphics resource, an asset bundle or a plain texture, shared by every user of
	/// its graphics id. <see cref="WaitingToLoadCount"/> counts the users that still hold it: it
	/// starts at 1 for the first user, and the resource may be unloaded once it is 0 or less.
	/// </summary>
	public class ResourceInfo
	{
		public int GraphicsID { get; }
		public AssetBundle Bundle { get; private set; }
		public Texture2D Texture { get; private set; }

		public int WaitingToLoadCount { get; set; } = 1;

		public ResourceInfo(int graphicsId, AssetBundle bundle)
		{
			GraphicsID = graphicsId;
			Bundle = bundle;
		}

		public ResourceInfo(int graphicsId, Texture2D texture)
		{
			GraphicsID = graphicsId;
			Texture = texture;
		}

		public bool IsLoaded
		{
			get { return Bundle != null || Texture != null; }
		}

		/// <summary>
		/// Unloads when no user holds the resource any more.
		/// </summary>
		/// <returns>true when it was unloaded (or held nothing).</returns>
		public bool TryUnload()
		{
			if (WaitingToLoadCount > 0)
				return false;
			UnloadImmediate();
			return true;
		}

		public void UnloadImmediate()
		{
			if (Bundle != null)
			{
				// Destroying the bundle object frees it together with what was loaded from it.
				Object.Destroy(Bundle);
				Bundle = null;
			}

			if (Texture != null)
			{
				Object.Destroy(Texture);
				Texture = null;
			}
		}

		public override string ToString()
		{
			return "ResourceInfo " + GraphicsID + (Bundle != null ? " bundle" : Texture != null ? " texture" : " empty") +
			       " users: " + WaitingToLoadCount;
		}
	}
}
