namespace Questland
{
	/// <summary>
	/// A font glyph, or a range of glyphs, whose absence from a font is not reported: GlyphId for
	/// one glyph (the range then -1, -1), or GlyphIdFrom..GlyphIdTo with GlyphId -1.
	/// </summary>
	public class MissingGlyphInfo
	{
		public readonly int GlyphId;
		public readonly int GlyphIdFrom;
		public readonly int GlyphIdTo;

		public MissingGlyphInfo(int glyphId, int glyphIdFrom, int glyphIdTo)
		{
			GlyphId = glyphId;
			GlyphIdFrom = glyphIdFrom;
			GlyphIdTo = glyphIdTo;
		}
	}
}
