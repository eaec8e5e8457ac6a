// FlatBuffers tables of the cached assets list, in the layout flatc writes for this schema:
//   table AssetEntryData { file_id:int; graphic_id:int; size:int; graphics_type:int;
//                          should_be_pre_downloaded:bool; md5:string; }
//   table AssetEntriesData { entries:[AssetEntryData]; }
//   root_type AssetEntriesData;
using Google.FlatBuffers;

namespace Stone.Utils.Settings.Serializers
{
	public struct AssetEntryData : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer
		{
			get { return __p.bb; }
		}

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Table(_i, _bb);
		}

		public AssetEntryData __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public int FileId
		{
			// Each field's vtable slot is 4 + 2 × its field index: FileId (index 0) uses 4, Size
			// (index 2) uses 8. A slot of 0 means the field was not written, so the schema default
			// 0 is returned.
			get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; }
		}

		public int GraphicId
		{
			get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; }
		}

		public int Size
		{
			get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; }
		}

		public int GraphicsType
		{
			get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; }
		}

		public bool ShouldBePreDownloaded
		{
			// Stored as one byte. Any non-zero byte reads as true, and an absent field reads as
			// false.
			get { int o = __p.__offset(12); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); }
		}

		public string Md5
		{
			// An absent field gives null rather than an empty string.
			get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; }
		}

		/// <summary>
		/// Opens a table of six fields. Md5's string must be created before this call, because the
		/// builder cannot build another object while a table is open.
		/// </summary>
		public static void StartAssetEntryData(FlatBufferBuilder builder) { builder.StartTable(6); }
		/// <summary>
		/// The last argument is the field default. A value equal to it is not written unless the
		/// builder forces defaults, and it reads back as the default.
		/// </summary>
		public static void AddFileId(FlatBufferBuilder builder, int fileId) { builder.AddInt(0, fileId, 0); }
		public static void AddGraphicId(FlatBufferBuilder builder, int graphicId) { builder.AddInt(1, graphicId, 0); }
		public static void AddSize(FlatBufferBuilder builder, int size) { builder.AddInt(2, size, 0); }
		public static void AddGraphicsType(FlatBufferBuilder builder, int graphicsType) { builder.AddInt(3, graphicsType, 0); }
		public static void AddShouldBePreDownloaded(FlatBufferBuilder builder, bool value) { builder.AddBool(4, value, false); }
		public static void AddMd5(FlatBufferBuilder builder, StringOffset md5Offset) { builder.AddOffset(5, md5Offset.Value, 0); }

		public static Offset<AssetEntryData> EndAssetEntryData(FlatBufferBuilder builder)
		{
			int o = builder.EndTable();
			return new Offset<AssetEntryData>(o);
		}
	}

	public struct AssetEntriesData : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer
		{
			get { return __p.bb; }
		}

		public static AssetEntriesData GetRootAsAssetEntriesData(ByteBuffer _bb)
		{
			// The first 4 bytes at the buffer position hold the root table's offset, relative to
			// that position.
			return new AssetEntriesData().__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
		}

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Table(_i, _bb);
		}

		public AssetEntriesData __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public AssetEntryData? Entries(int j)
		{
			int o = __p.__offset(4);
			// The vector holds one 4-byte offset per entry, and __indirect follows the one at j. j
			// must lie between 0 and EntriesLength - 1.
			return o != 0 ? (AssetEntryData?)new AssetEntryData().__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
		}

		public int EntriesLength
		{
			// When the vector is absent, the length is 0.
			get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; }
		}

		/// <summary>
		/// The entries vector must be created before this call.
		/// </summary>
		public static void StartAssetEntriesData(FlatBufferBuilder builder) { builder.StartTable(1); }
		public static void AddEntries(FlatBufferBuilder builder, VectorOffset entriesOffset) { builder.AddOffset(0, entriesOffset.Value, 0); }

		public static VectorOffset CreateEntriesVector(FlatBufferBuilder builder, Offset<AssetEntryData>[] data)
		{
			// Elements are 4-byte offsets, aligned to 4.
			builder.StartVector(4, data.Length, 4);
			// The builder writes back to front, so adding from the last offset keeps the entries
			// in their array order.
			for (int i = data.Length - 1; i >= 0; i--)
				builder.AddOffset(data[i].Value);
			return builder.EndVector();
		}

		public static Offset<AssetEntriesData> EndAssetEntriesData(FlatBufferBuilder builder)
		{
			int o = builder.EndTable();
			return new Offset<AssetEntriesData>(o);
		}
	}
}
