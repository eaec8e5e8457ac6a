/*
 * Callback type that reports a chosen glyph by its long id and returns nothing.
 */
namespace Questland
{
    public delegate void GlyphChosen(long glyphId);
}
