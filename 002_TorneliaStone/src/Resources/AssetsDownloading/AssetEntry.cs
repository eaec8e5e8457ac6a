/*
 * Immutable, serializable record of one downloadable asset: its file and graphic ids, packed size,
 * MD5, graphics type and whether to predownload it (true by default). It can be reduced to an
 * AssetBundleInfo and formatted for logs.
 */
using System;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources.AssetsDownloading
{
	[Serializable]
	public class AssetEntry
	{
		public int FileId { get; }
		public int GraphicId { get; }
		public int Size { get; }
		public MD5 MD5 { get; }
		public int GraphicsType { get; }
		public bool ShouldBePredownloaded { get; }

		public AssetEntry(int fileId, int graphicId, int size, MD5 md5, int type, bool shouldBePredownloaded = true)
		{
			FileId = fileId;
			GraphicId = graphicId;
			Size = size;
			MD5 = md5;
			GraphicsType = type;
			ShouldBePredownloaded = shouldBePredownloaded;
		}

		/// <summary>
		/// Keeps only the graphic id and MD5, dropping size, file id and type.
		/// </summary>
		internal AssetBundleInfo ToCurrentBundleInfo()
		{
			return new AssetBundleInfo(this.GraphicId, this.MD5);
		}

		public override string ToString()
		{
			return string.Format("GraphicsID: {0} FileID: {1} PackedMD5: {2} PackedLength {3}", this.GraphicId, this.FileId, this.MD5.MD5String,
				this.Size);
		}
	}
}
