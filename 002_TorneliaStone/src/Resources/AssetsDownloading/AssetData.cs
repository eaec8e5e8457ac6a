namespace Tornelia.Stone.Resources.AssetsDownloading
{
	/// <summary>
	/// Where one downloaded asset lies in the array it came in: its list entry, the offset of
	/// its first byte and its length.
	/// </summary>
	public class AssetData
	{
		public AssetEntry Entry { get; }
		public int Offset { get; }
		public int Length { get; }

		public AssetData(AssetEntry entry, int offset, int length)
		{
			Entry = entry;
			Offset = offset;
			Length = length;
		}

		public AssetBundleInfo BundleInfo
		{
			get { return Entry.ToCurrentBundleInfo(); }
		}

		public override string ToString()
		{
			return Entry + " at " + Offset + " length " + Length;
		}
	}
}
