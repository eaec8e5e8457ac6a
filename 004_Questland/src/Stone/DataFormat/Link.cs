namespace Stone.DataFormat
{

using System;
using Google.FlatBuffers;

/// <summary>
/// A combined effect of an item template table: the stat it raises, by how many percent, and the
/// item templates that must be worn together for it.
/// </summary>
public struct Link : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public Link __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public StatType E { get { int o = __p.__offset(4); return o != 0 ? (StatType)__p.bb.GetSbyte(o + __p.bb_pos) : StatType.Unknown; } }
  public int P { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public uint I(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUint(__p.__vector(o) + j * 4) : (uint)0; }
  public int ILength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public uint[] GetIArray() { return __p.__vector_as_array<uint>(8); }
};
}
