// Stand-in for Microsoft.Maui.Essentials: Clipboard / IClipboard, Share / IShare and ShareTextRequest
// (Microsoft.Maui.ApplicationModel.DataTransfer). There is no system clipboard or share sheet here: copying
// and sharing each write one line to standard output (what the user would paste or send).
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public partial interface IClipboard
{
    Task SetTextAsync(string text);
}

public static partial class Clipboard
{
    private static IClipboard _default;

    public static IClipboard Default
    {
        get => _default ??= new ClipboardImplementation();
        set => _default = value;
    }
}

public partial class ClipboardImplementation : IClipboard
{
    public Task SetTextAsync(string text)
    {
        Console.WriteLine($"[Clipboard] {text?.ReplaceLineEndings(" ")}");
        return Task.CompletedTask;
    }
}

public partial class ShareTextRequest
{
    public string Title { get; set; }
    public string Subject { get; set; }
    public string Text { get; set; }
}

public partial interface IShare
{
    Task RequestAsync(ShareTextRequest request);
}

public static partial class Share
{
    private static IShare _default;

    public static IShare Default
    {
        get => _default ??= new ShareImplementation();
        set => _default = value;
    }
}

public partial class ShareImplementation : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Console.WriteLine($"[Share] {request.Title} | {request.Subject} | {request.Text?.ReplaceLineEndings(" ")}");
        return Task.CompletedTask;
    }
}
