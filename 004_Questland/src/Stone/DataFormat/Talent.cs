/*
 * Reads one FlatBuffers table in place after __assign gives it a buffer and a position. Every
 * getter finds its field through the vtable and returns zero when the field was not written, so an
 * absent field reads the same as a stored zero. S is an int vector, read one element at a time or
 * copied whole by GetSArray.
 */
namespace Stone.DataFormat
{

using System;
using Google.FlatBuffers;

/// <summary>
/// The talent part of an item template table: its skills, graphics, required stars and what
/// extracting it gives.
/// </summary>
public struct Talent : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public Talent __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Ints are four bytes, so element j is at j * 4 from the vector start. j is not range-checked
  /// and must stay below SLength.
  /// </summary>
  public int S(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : (int)0; }
  public int SLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
  public int[] GetSArray() { return __p.__vector_as_array<int>(4); }
  public int Back { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Preview { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Stars { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  /// <summary>
  /// Unlike the other scalars, this one is read as an unsigned int.
  /// </summary>
  public uint ExtrTpl { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public int ExtrAmount { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
};
}
