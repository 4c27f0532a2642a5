// Stand-in for Microsoft.Maui.Essentials: FilePicker / IFilePicker, PickOptions, FileBase and FileResult (Microsoft.Maui.Storage).
// The files the user picks are those listed in OBLEVEX_PICK_FILES (paths separated by the platform's path
// separator, ':' on Linux/macOS, ';' on Windows), read at each pick; listed paths that don't exist are not offered.
// Unset or empty: the user cancels (nothing picked). Each pick writes one line to standard output.
namespace Microsoft.Maui.Storage;

public partial class PickOptions
{
    public string PickerTitle { get; set; }
}

public partial class FileBase
{
    public FileBase(string fullPath) => FullPath = fullPath;

    public string FullPath { get; }
}

public partial class FileResult : FileBase
{
    public FileResult(string fullPath) : base(fullPath) { }
}

public partial interface IFilePicker
{
    Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null);
}

public static partial class FilePicker
{
    private static IFilePicker _default;

    public static IFilePicker Default
    {
        get => _default ??= new FilePickerImplementation();
        set => _default = value;
    }
}

public partial class FilePickerImplementation : IFilePicker
{
    public const string PickFilesVariable = "OBLEVEX_PICK_FILES";

    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
    {
        var listed = Environment.GetEnvironmentVariable(PickFilesVariable) ?? string.Empty;
        var picked = listed
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(File.Exists)
            .Select(path => new FileResult(Path.GetFullPath(path)))
            .ToList();
        Console.WriteLine($"[FilePicker] {options?.PickerTitle}: {picked.Count} file(s) picked");
        return Task.FromResult<IEnumerable<FileResult>>(picked);
    }
}
