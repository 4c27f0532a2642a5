using SkiaSharp;

namespace ObleVex.Tests;

/// <summary>Real files a user would pick, made by the tests.</summary>
public static class TestFiles
{
    /// <summary>A PNG of one random colour (so that each has its own checksum).</summary>
    public static string Png(string dir, string name, int width, int height)
    {
        string path = Path.Combine(dir, name);
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
            canvas.Clear(new SKColor((uint)Random.Shared.Next() | 0xFF000000));
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    public static string Text(string dir, string name)
    {
        string path = Path.Combine(dir, name);
        // The Guid gives each text file its own content.
        File.WriteAllText(path, "notes " + Guid.NewGuid());
        return path;
    }
}
