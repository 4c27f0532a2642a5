// Stand-in for Microsoft.Maui.Essentials: FileSystem / IFileSystem (Microsoft.Maui.Storage).
// App data and cache live under OBLEVEX_DATA_DIR (default: an "ObleVex" folder in the temp dir), in Data/ and Cache/.
// App package files are the app's Resources/Raw files, copied beside the program (AppContext.BaseDirectory).
namespace Microsoft.Maui.Storage;

public partial interface IFileSystem
{
    string AppDataDirectory { get; }
    string CacheDirectory { get; }
    Task<Stream> OpenAppPackageFileAsync(string filename);
}

public static partial class FileSystem
{
    private static IFileSystem _current;

    public static IFileSystem Current
    {
        get => _current ??= new FileSystemImplementation();
        set => _current = value;
    }

    public static string CacheDirectory => Current.CacheDirectory;

    public static Task<Stream> OpenAppPackageFileAsync(string filename) => Current.OpenAppPackageFileAsync(filename);
}

public partial class FileSystemImplementation : IFileSystem
{
    public const string DataDirVariable = "OBLEVEX_DATA_DIR";

    /// <summary>The folder everything the app keeps on this machine goes under (read at each use).</summary>
    public static string Root =>
        Environment.GetEnvironmentVariable(DataDirVariable) is { Length: > 0 } dir ? dir : Path.Combine(Path.GetTempPath(), "ObleVex");

    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "Data")).FullName;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "Cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        var path = Path.Combine(AppContext.BaseDirectory, filename.Replace('\\', Path.DirectorySeparatorChar));
        return Task.FromResult<Stream>(File.OpenRead(path));
    }
}
