/*
 * Maps a FileTypeGroup to one of four glyph strings. Any value other than Document, Image or
 * Multimedia falls back to the generic glyph.
 */
using ObleVex.Core.Enumerations;
namespace LannoTro.Controls;

public static class FileTypeGlyphs
{
    private const string DocumentGlyph = "\uf15c";
    private const string ImageGlyph = "\uf1c5";
    private const string MultimediaGlyph = "\uf1c8";
    private const string OthersGlyph = "\uf15b";

    public static string Get(FileTypeGroup group) => group switch
    {
        FileTypeGroup.Document => DocumentGlyph,
        FileTypeGroup.Image => ImageGlyph,
        FileTypeGroup.Multimedia => MultimediaGlyph,
        _ => OthersGlyph
    };
}
