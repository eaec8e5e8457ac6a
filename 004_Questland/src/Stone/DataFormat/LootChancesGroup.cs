/*
 * Reads one FlatBuffers table in place without copying it. __assign points the struct at a table
 * position in a buffer. Each accessor then looks up its field's vtable slot and gives a default
 * when the field was never written. Qualities and Chances are separate vectors, each with its own
 * length, read by index.
 */
namespace Stone.DataFormat
{

using System;
using Google.FlatBuffers;

/// <summary>
/// One drop-rate group of an item template table: an item group, its qualities and the chance of
/// each quality.
/// </summary>
public struct LootChancesGroup : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public LootChancesGroup __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ItemGroup ItemGroup { get { int o = __p.__offset(4); return o != 0 ? (ItemGroup)__p.bb.GetSbyte(o + __p.bb_pos) : ItemGroup.Unknown; } }
  /// <summary>
  /// Each quality is one signed byte, so element j sits j bytes into the vector. j must stay below
  /// QualitiesLength.
  /// </summary>
  public ItemQuality Qualities(int j) { int o = __p.__offset(6); return o != 0 ? (ItemQuality)__p.bb.GetSbyte(__p.__vector(o) + j * 1) : (ItemQuality)0; }
  public int QualitiesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
  /// <summary>
  /// Floats take four bytes each, hence j * 4. For example, j = 2 reads bytes 8 to 11 of the
  /// vector. j must stay below ChancesLength.
  /// </summary>
  public float Chances(int j) { int o = __p.__offset(8); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int ChancesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
  public float[] GetChancesArray() { return __p.__vector_as_array<float>(8); }
};
}
