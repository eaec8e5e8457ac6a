using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// Names one version of a graphics bundle: its graphics id and the checksum of its file. The
	/// stored file is named after both, so a new version never reuses an old file.
	/// </summary>
	public class AssetBundleInfo
	{
		public int GraphicsId { get; }
		public MD5 MD5 { get; }

		/// <summary>
		/// The checksum as the list gives it (it may hold only the beginning of the full one).
		/// </summary>
		public MD5 MD5Fragment
		{
			get { return MD5; }
		}

		public AssetBundleInfo(int graphicsId, MD5 md5 = null)
		{
			GraphicsId = graphicsId;
			MD5 = md5 ?? new MD5(string.Empty);
		}

		/// <summary>
		/// "id_md5.bundle", or "id.bundle" when no checksum is known.
		/// </summary>
		public string FileName
		{
			get
			{
				return string.IsNullOrEmpty(MD5.MD5String)
					? GraphicsId + ".bundle"
					: GraphicsId + "_" + MD5.MD5String + ".bundle";
			}
		}

		public override string ToString()
		{
			return "AssetBundleInfo " + FileName;
		}
	}
}
