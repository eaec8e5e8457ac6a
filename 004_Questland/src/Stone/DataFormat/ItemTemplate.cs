namespace Stone.DataFormat
{

using System;
using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;

public struct ItemTemplate : IFlatbufferObject, Questland.IItemTemplate
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static ItemTemplate GetRootAsItemTemplate(ByteBuffer _bb) { return GetRootAsItemTemplate(_bb, new ItemTemplate()); }
  public static ItemTemplate GetRootAsItemTemplate(ByteBuffer _bb, ItemTemplate obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public ItemTemplate __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint T { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public string N { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetNBytes() { return __p.__vector_as_span(6); }
#else
  public ArraySegment<byte>? GetNBytes() { return __p.__vector_as_arraysegment(6); }
#endif
  public byte[] GetNArray() { return __p.__vector_as_array<byte>(6); }
  public EquipSlot S { get { int o = __p.__offset(8); return o != 0 ? (EquipSlot)__p.bb.GetSbyte(o + __p.bb_pos) : EquipSlot.Unknown; } }
  public ItemQuality Q { get { int o = __p.__offset(10); return o != 0 ? (ItemQuality)__p.bb.GetSbyte(o + __p.bb_pos) : ItemQuality.Unknown; } }
  public int I { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int I2 { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool Val { get { int o = __p.__offset(16); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int G { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool IsSend { get { int o = __p.__offset(20); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int P { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public string D { get { int o = __p.__offset(24); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetDBytes() { return __p.__vector_as_span(24); }
#else
  public ArraySegment<byte>? GetDBytes() { return __p.__vector_as_arraysegment(24); }
#endif
  public byte[] GetDArray() { return __p.__vector_as_array<byte>(24); }
  public bool Hid { get { int o = __p.__offset(26); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int Ord { get { int o = __p.__offset(28); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public uint Set { get { int o = __p.__offset(30); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public int ISd { get { int o = __p.__offset(32); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Prvw { get { int o = __p.__offset(34); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool IsUchest { get { int o = __p.__offset(36); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int UchestRoll { get { int o = __p.__offset(38); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Ip { get { int o = __p.__offset(40); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool Si { get { int o = __p.__offset(42); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public int Rm { get { int o = __p.__offset(44); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Pskls(int j) { int o = __p.__offset(46); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : (int)0; }
  public int PsklsLength { get { int o = __p.__offset(46); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetPsklsBytes() { return __p.__vector_as_span(46); }
#else
  public ArraySegment<byte>? GetPsklsBytes() { return __p.__vector_as_arraysegment(46); }
#endif
  public int[] GetPsklsArray() { return __p.__vector_as_array<int>(46); }
  public int StatsDmg { get { int o = __p.__offset(48); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsDmgInc { get { int o = __p.__offset(50); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsDef { get { int o = __p.__offset(52); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsDefInc { get { int o = __p.__offset(54); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsHp { get { int o = __p.__offset(56); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsHpInc { get { int o = __p.__offset(58); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsMagic { get { int o = __p.__offset(60); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int StatsMagicInc { get { int o = __p.__offset(62); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public Talent? Talent { get { int o = __p.__offset(64); return o != 0 ? (Talent?)(new Talent()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
  public Link? Links(int j) { int o = __p.__offset(66); return o != 0 ? (Link?)(new Link()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int LinksLength { get { int o = __p.__offset(66); return o != 0 ? __p.__vector_len(o) : 0; } }
  public int Lvl { get { int o = __p.__offset(68); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int Req { get { int o = __p.__offset(70); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public uint Ritem { get { int o = __p.__offset(72); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public ItemEffect UeffN { get { int o = __p.__offset(74); return o != 0 ? (ItemEffect)__p.bb.GetSbyte(o + __p.bb_pos) : ItemEffect.Unknown; } }
  public int UeffP { get { int o = __p.__offset(76); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int UeffC { get { int o = __p.__offset(78); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public TargetPlace UeffT { get { int o = __p.__offset(80); return o != 0 ? (TargetPlace)__p.bb.GetSbyte(o + __p.bb_pos) : TargetPlace.None; } }
  public int PreviewGold { get { int o = __p.__offset(82); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int PreviewPremium { get { int o = __p.__offset(84); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public bool PreviewGuaranteed { get { int o = __p.__offset(86); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public uint PreviewItemsIds(int j) { int o = __p.__offset(88); return o != 0 ? __p.bb.GetUint(__p.__vector(o) + j * 4) : (uint)0; }
  public int PreviewItemsIdsLength { get { int o = __p.__offset(88); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetPreviewItemsIdsBytes() { return __p.__vector_as_span(88); }
#else
  public ArraySegment<byte>? GetPreviewItemsIdsBytes() { return __p.__vector_as_arraysegment(88); }
#endif
  public uint[] GetPreviewItemsIdsArray() { return __p.__vector_as_array<uint>(88); }
  public uint PreviewItemsAmount(int j) { int o = __p.__offset(90); return o != 0 ? __p.bb.GetUint(__p.__vector(o) + j * 4) : (uint)0; }
  public int PreviewItemsAmountLength { get { int o = __p.__offset(90); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetPreviewItemsAmountBytes() { return __p.__vector_as_span(90); }
#else
  public ArraySegment<byte>? GetPreviewItemsAmountBytes() { return __p.__vector_as_arraysegment(90); }
#endif
  public uint[] GetPreviewItemsAmountArray() { return __p.__vector_as_array<uint>(90); }
  public bool BannerS { get { int o = __p.__offset(92); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
  public BannerPart BannerP { get { int o = __p.__offset(94); return o != 0 ? (BannerPart)__p.bb.GetSbyte(o + __p.bb_pos) : BannerPart.Unknown; } }
  public string BannerC { get { int o = __p.__offset(96); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetBannerCBytes() { return __p.__vector_as_span(96); }
#else
  public ArraySegment<byte>? GetBannerCBytes() { return __p.__vector_as_arraysegment(96); }
#endif
  public byte[] GetBannerCArray() { return __p.__vector_as_array<byte>(96); }
  public int BannerO { get { int o = __p.__offset(98); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public int BannerGId(int j) { int o = __p.__offset(100); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : (int)0; }
  public int BannerGIdLength { get { int o = __p.__offset(100); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetBannerGIdBytes() { return __p.__vector_as_span(100); }
#else
  public ArraySegment<byte>? GetBannerGIdBytes() { return __p.__vector_as_arraysegment(100); }
#endif
  public int[] GetBannerGIdArray() { return __p.__vector_as_array<int>(100); }
  public string BannerGName(int j) { int o = __p.__offset(102); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
  public int BannerGNameLength { get { int o = __p.__offset(102); return o != 0 ? __p.__vector_len(o) : 0; } }
  public LootChancesGroup? LootChances(int j) { int o = __p.__offset(104); return o != 0 ? (LootChancesGroup?)(new LootChancesGroup()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int LootChancesLength { get { int o = __p.__offset(104); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<ItemTemplate> CreateItemTemplate(FlatBufferBuilder builder,
      uint t = 0,
      StringOffset nOffset = default(StringOffset),
      EquipSlot s = EquipSlot.Unknown,
      ItemQuality q = ItemQuality.Unknown,
      int i = 0,
      int i2 = 0,
      bool val = false,
      int g = 0,
      bool is_send = false,
      int p = 0,
      StringOffset dOffset = default(StringOffset),
      bool hid = false,
      int ord = 0,
      uint set = 0,
      int i_sd = 0,
      int prvw = 0,
      bool is_uchest = false,
      int uchest_roll = 0,
      int ip = 0,
      bool si = false,
      int rm = 0,
      VectorOffset psklsOffset = default(VectorOffset),
      int stats_dmg = 0,
      int stats_dmg_inc = 0,
      int stats_def = 0,
      int stats_def_inc = 0,
      int stats_hp = 0,
      int stats_hp_inc = 0,
      int stats_magic = 0,
      int stats_magic_inc = 0,
      Offset<Talent> talentOffset = default(Offset<Talent>),
      VectorOffset linksOffset = default(VectorOffset),
      int lvl = 0,
      int req = 0,
      uint ritem = 0,
      ItemEffect ueff_n = ItemEffect.Unknown,
      int ueff_p = 0,
      int ueff_c = 0,
      TargetPlace ueff_t = TargetPlace.None,
      int preview_gold = 0,
      int preview_premium = 0,
      bool preview_guaranteed = false,
      VectorOffset preview_items_idsOffset = default(VectorOffset),
      VectorOffset preview_items_amountOffset = default(VectorOffset),
      bool banner_s = false,
      BannerPart banner_p = BannerPart.Unknown,
      StringOffset banner_cOffset = default(StringOffset),
      int banner_o = 0,
      VectorOffset banner_g_idOffset = default(VectorOffset),
      VectorOffset banner_g_nameOffset = default(VectorOffset),
      VectorOffset loot_chancesOffset = default(VectorOffset)) {
    builder.StartTable(51);
    ItemTemplate.AddLootChances(builder, loot_chancesOffset);
    ItemTemplate.AddBannerGName(builder, banner_g_nameOffset);
    ItemTemplate.AddBannerGId(builder, banner_g_idOffset);
    ItemTemplate.AddBannerO(builder, banner_o);
    ItemTemplate.AddBannerC(builder, banner_cOffset);
    ItemTemplate.AddPreviewItemsAmount(builder, preview_items_amountOffset);
    ItemTemplate.AddPreviewItemsIds(builder, preview_items_idsOffset);
    ItemTemplate.AddPreviewPremium(builder, preview_premium);
    ItemTemplate.AddPreviewGold(builder, preview_gold);
    ItemTemplate.AddUeffC(builder, ueff_c);
    ItemTemplate.AddUeffP(builder, ueff_p);
    ItemTemplate.AddRitem(builder, ritem);
    ItemTemplate.AddReq(builder, req);
    ItemTemplate.AddLvl(builder, lvl);
    ItemTemplate.AddLinks(builder, linksOffset);
    ItemTemplate.AddTalent(builder, talentOffset);
    ItemTemplate.AddStatsMagicInc(builder, stats_magic_inc);
    ItemTemplate.AddStatsMagic(builder, stats_magic);
    ItemTemplate.AddStatsHpInc(builder, stats_hp_inc);
    ItemTemplate.AddStatsHp(builder, stats_hp);
    ItemTemplate.AddStatsDefInc(builder, stats_def_inc);
    ItemTemplate.AddStatsDef(builder, stats_def);
    ItemTemplate.AddStatsDmgInc(builder, stats_dmg_inc);
    ItemTemplate.AddStatsDmg(builder, stats_dmg);
    ItemTemplate.AddPskls(builder, psklsOffset);
    ItemTemplate.AddRm(builder, rm);
    ItemTemplate.AddIp(builder, ip);
    ItemTemplate.AddUchestRoll(builder, uchest_roll);
    ItemTemplate.AddPrvw(builder, prvw);
    ItemTemplate.AddISd(builder, i_sd);
    ItemTemplate.AddSet(builder, set);
    ItemTemplate.AddOrd(builder, ord);
    ItemTemplate.AddD(builder, dOffset);
    ItemTemplate.AddP(builder, p);
    ItemTemplate.AddG(builder, g);
    ItemTemplate.AddI2(builder, i2);
    ItemTemplate.AddI(builder, i);
    ItemTemplate.AddN(builder, nOffset);
    ItemTemplate.AddT(builder, t);
    ItemTemplate.AddBannerP(builder, banner_p);
    ItemTemplate.AddBannerS(builder, banner_s);
    ItemTemplate.AddPreviewGuaranteed(builder, preview_guaranteed);
    ItemTemplate.AddUeffT(builder, ueff_t);
    ItemTemplate.AddUeffN(builder, ueff_n);
    ItemTemplate.AddSi(builder, si);
    ItemTemplate.AddIsUchest(builder, is_uchest);
    ItemTemplate.AddHid(builder, hid);
    ItemTemplate.AddIsSend(builder, is_send);
    ItemTemplate.AddVal(builder, val);
    ItemTemplate.AddQ(builder, q);
    ItemTemplate.AddS(builder, s);
    return ItemTemplate.EndItemTemplate(builder);
  }

  public static void StartItemTemplate(FlatBufferBuilder builder) { builder.StartTable(51); }
  public static void AddT(FlatBufferBuilder builder, uint t) { builder.AddUint(0, t, 0); }
  public static void AddN(FlatBufferBuilder builder, StringOffset nOffset) { builder.AddOffset(1, nOffset.Value, 0); }
  public static void AddS(FlatBufferBuilder builder, EquipSlot s) { builder.AddSbyte(2, (sbyte)s, 0); }
  public static void AddQ(FlatBufferBuilder builder, ItemQuality q) { builder.AddSbyte(3, (sbyte)q, 0); }
  public static void AddI(FlatBufferBuilder builder, int i) { builder.AddInt(4, i, 0); }
  public static void AddI2(FlatBufferBuilder builder, int i2) { builder.AddInt(5, i2, 0); }
  public static void AddVal(FlatBufferBuilder builder, bool val) { builder.AddBool(6, val, false); }
  public static void AddG(FlatBufferBuilder builder, int g) { builder.AddInt(7, g, 0); }
  public static void AddIsSend(FlatBufferBuilder builder, bool isSend) { builder.AddBool(8, isSend, false); }
  public static void AddP(FlatBufferBuilder builder, int p) { builder.AddInt(9, p, 0); }
  public static void AddD(FlatBufferBuilder builder, StringOffset dOffset) { builder.AddOffset(10, dOffset.Value, 0); }
  public static void AddHid(FlatBufferBuilder builder, bool hid) { builder.AddBool(11, hid, false); }
  public static void AddOrd(FlatBufferBuilder builder, int ord) { builder.AddInt(12, ord, 0); }
  public static void AddSet(FlatBufferBuilder builder, uint set) { builder.AddUint(13, set, 0); }
  public static void AddISd(FlatBufferBuilder builder, int iSd) { builder.AddInt(14, iSd, 0); }
  public static void AddPrvw(FlatBufferBuilder builder, int prvw) { builder.AddInt(15, prvw, 0); }
  public static void AddIsUchest(FlatBufferBuilder builder, bool isUchest) { builder.AddBool(16, isUchest, false); }
  public static void AddUchestRoll(FlatBufferBuilder builder, int uchestRoll) { builder.AddInt(17, uchestRoll, 0); }
  public static void AddIp(FlatBufferBuilder builder, int ip) { builder.AddInt(18, ip, 0); }
  public static void AddSi(FlatBufferBuilder builder, bool si) { builder.AddBool(19, si, false); }
  public static void AddRm(FlatBufferBuilder builder, int rm) { builder.AddInt(20, rm, 0); }
  public static void AddPskls(FlatBufferBuilder builder, VectorOffset psklsOffset) { builder.AddOffset(21, psklsOffset.Value, 0); }
  public static VectorOffset CreatePsklsVector(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
  public static VectorOffset CreatePsklsVectorBlock(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartPsklsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddStatsDmg(FlatBufferBuilder builder, int statsDmg) { builder.AddInt(22, statsDmg, 0); }
  public static void AddStatsDmgInc(FlatBufferBuilder builder, int statsDmgInc) { builder.AddInt(23, statsDmgInc, 0); }
  public static void AddStatsDef(FlatBufferBuilder builder, int statsDef) { builder.AddInt(24, statsDef, 0); }
  public static void AddStatsDefInc(FlatBufferBuilder builder, int statsDefInc) { builder.AddInt(25, statsDefInc, 0); }
  public static void AddStatsHp(FlatBufferBuilder builder, int statsHp) { builder.AddInt(26, statsHp, 0); }
  public static void AddStatsHpInc(FlatBufferBuilder builder, int statsHpInc) { builder.AddInt(27, statsHpInc, 0); }
  public static void AddStatsMagic(FlatBufferBuilder builder, int statsMagic) { builder.AddInt(28, statsMagic, 0); }
  public static void AddStatsMagicInc(FlatBufferBuilder builder, int statsMagicInc) { builder.AddInt(29, statsMagicInc, 0); }
  public static void AddTalent(FlatBufferBuilder builder, Offset<Talent> talentOffset) { builder.AddOffset(30, talentOffset.Value, 0); }
  public static void AddLinks(FlatBufferBuilder builder, VectorOffset linksOffset) { builder.AddOffset(31, linksOffset.Value, 0); }
  public static VectorOffset CreateLinksVector(FlatBufferBuilder builder, Offset<Link>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateLinksVectorBlock(FlatBufferBuilder builder, Offset<Link>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartLinksVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddLvl(FlatBufferBuilder builder, int lvl) { builder.AddInt(32, lvl, 0); }
  public static void AddReq(FlatBufferBuilder builder, int req) { builder.AddInt(33, req, 0); }
  public static void AddRitem(FlatBufferBuilder builder, uint ritem) { builder.AddUint(34, ritem, 0); }
  public static void AddUeffN(FlatBufferBuilder builder, ItemEffect ueffN) { builder.AddSbyte(35, (sbyte)ueffN, 0); }
  public static void AddUeffP(FlatBufferBuilder builder, int ueffP) { builder.AddInt(36, ueffP, 0); }
  public static void AddUeffC(FlatBufferBuilder builder, int ueffC) { builder.AddInt(37, ueffC, 0); }
  public static void AddUeffT(FlatBufferBuilder builder, TargetPlace ueffT) { builder.AddSbyte(38, (sbyte)ueffT, 0); }
  public static void AddPreviewGold(FlatBufferBuilder builder, int previewGold) { builder.AddInt(39, previewGold, 0); }
  public static void AddPreviewPremium(FlatBufferBuilder builder, int previewPremium) { builder.AddInt(40, previewPremium, 0); }
  public static void AddPreviewGuaranteed(FlatBufferBuilder builder, bool previewGuaranteed) { builder.AddBool(41, previewGuaranteed, false); }
  public static void AddPreviewItemsIds(FlatBufferBuilder builder, VectorOffset previewItemsIdsOffset) { builder.AddOffset(42, previewItemsIdsOffset.Value, 0); }
  public static VectorOffset CreatePreviewItemsIdsVector(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddUint(data[i]); return builder.EndVector(); }
  public static VectorOffset CreatePreviewItemsIdsVectorBlock(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartPreviewItemsIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddPreviewItemsAmount(FlatBufferBuilder builder, VectorOffset previewItemsAmountOffset) { builder.AddOffset(43, previewItemsAmountOffset.Value, 0); }
  public static VectorOffset CreatePreviewItemsAmountVector(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddUint(data[i]); return builder.EndVector(); }
  public static VectorOffset CreatePreviewItemsAmountVectorBlock(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartPreviewItemsAmountVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddBannerS(FlatBufferBuilder builder, bool bannerS) { builder.AddBool(44, bannerS, false); }
  public static void AddBannerP(FlatBufferBuilder builder, BannerPart bannerP) { builder.AddSbyte(45, (sbyte)bannerP, 0); }
  public static void AddBannerC(FlatBufferBuilder builder, StringOffset bannerCOffset) { builder.AddOffset(46, bannerCOffset.Value, 0); }
  public static void AddBannerO(FlatBufferBuilder builder, int bannerO) { builder.AddInt(47, bannerO, 0); }
  public static void AddBannerGId(FlatBufferBuilder builder, VectorOffset bannerGIdOffset) { builder.AddOffset(48, bannerGIdOffset.Value, 0); }
  public static VectorOffset CreateBannerGIdVector(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateBannerGIdVectorBlock(FlatBufferBuilder builder, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartBannerGIdVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddBannerGName(FlatBufferBuilder builder, VectorOffset bannerGNameOffset) { builder.AddOffset(49, bannerGNameOffset.Value, 0); }
  public static VectorOffset CreateBannerGNameVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateBannerGNameVectorBlock(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartBannerGNameVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddLootChances(FlatBufferBuilder builder, VectorOffset lootChancesOffset) { builder.AddOffset(50, lootChancesOffset.Value, 0); }
  public static VectorOffset CreateLootChancesVector(FlatBufferBuilder builder, Offset<LootChancesGroup>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateLootChancesVectorBlock(FlatBufferBuilder builder, Offset<LootChancesGroup>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartLootChancesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<ItemTemplate> EndItemTemplate(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<ItemTemplate>(o);
  }
  #region meta

  private static readonly List<Questland.ItemTemplateData.CombinedEffectData> _emptyCombinedEffects = new List<Questland.ItemTemplateData.CombinedEffectData>();
  private static readonly List<List<uint>> _emptyPreviewItems = new List<List<uint>>();
  private static readonly Questland.ItemTemplateData.BannerInfo _emptyBanner = new Questland.ItemTemplateData.BannerInfo();
  private static readonly Questland.ItemTemplateData.TalentInfo _emptyTalentInfo = new Questland.ItemTemplateData.TalentInfo();
  private static readonly Dictionary<uint, Cache> _caches = new Dictionary<uint, Cache>();

  private class Cache
  {
    public Questland.ItemStatsData Stats;
    public Questland.ItemStatsData StatsIncrements;
    public List<Questland.ItemTemplateData.CombinedEffectData> CombinedEffects;
    public List<List<uint>> PreviewItems;
    public Questland.ItemData PartsCombinedItem;
    public Questland.ItemTemplateData.BannerInfo BannerInfo;
    public Questland.DropRatesData DropRates;
    public Questland.ItemTemplateData.TalentInfo TalentInfo;
  }

  private static Cache GetCache(uint id)
  {
    if (!_caches.TryGetValue(id, out var cache))
    {
      cache = new Cache();
      _caches[id] = cache;
    }

    return cache;
  }

  public static void CleanCache()
    => _caches.Clear();

  // IItemTemplate
  public uint ID => T;
  public bool Valid => true;
  public uint WearableSetID => this.Set;
  public string Name => this.N;
  public string Description => this.D;
  public Questland.GearItem.EquipSlot Slot => (Questland.GearItem.EquipSlot)this.S;
  public Questland.GearItem.ItemQuality Quality => (Questland.GearItem.ItemQuality)this.Q;
  public int GraphicsID => this.I;
  public int IconSDGraphicsID => this.ISd;
  public int PreviewGraphicsID => this.Prvw;
  public bool IsValuable => this.Val;
  public int BuyPriceBasic => this.G;
  public int BuyPricePremium => this.P;

  public Questland.ItemStatsData Stats
  {
    get
    {
      var cache = GetCache(this.T);
      if (cache.Stats == null)
      {
        cache.Stats = new Questland.ItemStatsData
        {
          Attack = this.StatsDmg,
          Defense = this.StatsDef,
          Health = this.StatsHp,
          Magic = this.StatsMagic,
        };
        cache.Stats.CalculateData();
      }

      return cache.Stats;
    }
  }

  public Questland.ItemStatsData StatIncrements
  {
    get
    {
      var cache = GetCache(this.T);
      if (cache.StatsIncrements == null)
      {
        cache.StatsIncrements = new Questland.ItemStatsData
        {
          Attack = this.StatsDmgInc,
          Defense = this.StatsDefInc,
          Health = this.StatsHpInc,
          Magic = this.StatsMagicInc,
        };
        cache.StatsIncrements.CalculateData();
      }

      return cache.StatsIncrements;
    }
  }

  public List<Questland.ItemTemplateData.CombinedEffectData> CombinedEffects
  {
    get
    {
      var count = this.LinksLength;
      if (count == 0)
        return _emptyCombinedEffects;

      var cache = GetCache(this.T);
      if (cache.CombinedEffects == null)
      {
        cache.CombinedEffects = new List<Questland.ItemTemplateData.CombinedEffectData>();
        for (int i = 0, iMax = this.LinksLength; i < iMax; i++)
        {
          var link = this.Links(i);
          if (!link.HasValue)
            continue;

          var linkData = new Questland.ItemTemplateData.CombinedEffectData
          {
            EffectType = (Questland.GearItem.StatType) link.Value.E,
            ValuePct = link.Value.P,
          };
          linkData.RequiredItemTemplates.AddRange(link.Value.GetIArray());
          cache.CombinedEffects.Add(linkData);
        }
      }

      return cache.CombinedEffects;
    }
  }

  public Questland.GearItem.ItemEffect Effect => (Questland.GearItem.ItemEffect)this.UeffN;
  public int EffectValue => this.UeffP;
  public int EffectRequiredAmount => this.UeffC;
  public int RequiredLevel => this.Lvl;

  public List<List<uint>> PreviewItems
  {
    get
    {
      var count = this.PreviewItemsIdsLength;
      if (count == 0)
        return _emptyPreviewItems;

      var cache = GetCache(this.T);
      if (cache.PreviewItems == null)
      {
        cache.PreviewItems = new List<List<uint>>();
        for (int i = 0, iMax = this.PreviewItemsIdsLength; i < iMax; i++)
        {
          cache.PreviewItems.Add(new List<uint>
          {
            this.PreviewItemsIds(i),
            this.PreviewItemsAmount(i),
          });
        }
      }

      return cache.PreviewItems;
    }
  }

  public bool GuaranteedRewards => this.PreviewGuaranteed;

  public int PartsRequiredCount => this.Req;
  public int SortingOrder => this.Ord;

  public Questland.ItemData PartsCombinedItem
  {
    get
    {
      var cache = GetCache(this.T);
      return cache.PartsCombinedItem ?? (cache.PartsCombinedItem = new Questland.ItemData {TemplateID = this.Ritem});
    }
  }

  public List<uint> BonusItems { get; set; }

  public Questland.UsableItemTargetPlace UsableItemTargetPlace => (Questland.UsableItemTargetPlace)this.UeffT;
  public bool IsHiddenInOrbList => this.Hid;

  public bool IsUniversalKey => this.IsUchest;
  public int UniversalKeyRollerID => this.UchestRoll;

  public Questland.ItemTemplateData.BannerInfo Banner
  {
    get
    {
      if (this.S != EquipSlot.GuildBanner)
        return _emptyBanner;

      var cache = GetCache(this.T);
      if (cache.BannerInfo == null)
      {
        if (!UnityEngine.ColorUtility.TryParseHtmlString(this.BannerC, out var tCol))
          tCol = UnityEngine.Color.white;

        cache.BannerInfo = new Questland.ItemTemplateData.BannerInfo
        {
          Color = tCol,
          IsAvailable = this.BannerS,
          Part = (Questland.GearItem.BannerPart)this.BannerP,
        };

        for (int i = 0, iMax = this.BannerGIdLength; i < iMax; i++)
          cache.BannerInfo.AvatarIDs[this.BannerGId(i)] = this.BannerGName(i);
      }
      return cache.BannerInfo;
    }
  }

  public int IndexPoints => this.Ip;
  public bool VisibleInIndex => this.Si;
  public int GraphicsBodyID => this.I2;
  public bool IsGift => this.IsSend;
  public int EventID => this.Rm;

  public Questland.DropRatesData DropRates
  {
    get
    {
      var count = this.LootChancesLength;
      if (count == 0)
        return null;

      var cache = GetCache(this.T);
      if (cache.DropRates == null)
      {
        var groups = new List<Questland.DropRatesGroupData>();
        for (int i = 0, iMax = this.LootChancesLength; i < iMax; i++)
        {
          var loot = this.LootChances(i);
          if (!loot.HasValue)
            continue;

          var qualities = new List<Questland.GearItem.ItemQuality>();
          for (int j = 0, jMax = loot.Value.QualitiesLength; j < jMax; j++)
            qualities.Add((Questland.GearItem.ItemQuality) loot.Value.Qualities(j));

          groups.Add(new Questland.DropRatesGroupData
          {
            group = (Questland.GearItem.ItemGroup) loot.Value.ItemGroup,
            qualities = qualities,
            chances = loot.Value.ChancesLength > 0
              ? loot.Value.GetChancesArray().ToList()
              : new List<float>(),
          });
        }

        cache.DropRates = new Questland.DropRatesData
        {
          groups = groups,
        };
      }
      return cache.DropRates;
    }
  }

  public Questland.ItemTemplateData.TalentInfo TalentInfo
  {
    get
    {
      if (this.S != EquipSlot.TalentOne && this.S != EquipSlot.TalentTwo && this.S != EquipSlot.TalentThree)
        return _emptyTalentInfo;

      if (!this.Talent.HasValue)
        return _emptyTalentInfo;

      var cache = GetCache(this.T);
      if (cache.TalentInfo == null)
      {
        cache.TalentInfo = new Questland.ItemTemplateData.TalentInfo
        {
          BackgroundGraphicID = this.Talent.Value.Back,
          ExtractAmount = this.Talent.Value.ExtrAmount,
          ExtractTemplate = this.Talent.Value.ExtrTpl,
          PreviewGraphicID = this.Talent.Value.Preview,
          RequiredStars = this.Talent.Value.Stars,
        };
        cache.TalentInfo.Skills.AddRange(this.Talent.Value.GetSArray());
      }

      return cache.TalentInfo;
    }
  }

  public int[] PassiveSkillIDs => this.GetPsklsArray();
  #endregion
};
}
