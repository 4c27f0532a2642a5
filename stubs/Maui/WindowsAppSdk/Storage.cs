// Stand-in for WinRT / Windows App SDK: Windows.Storage.StorageFile, Windows.Storage.Pickers.FileSavePicker and the
// stream extension OpenStreamForWriteAsync. The save picker answers the suggested file name in the folder the user
// would save into: OBLEVEX_SAVE_DIR (default: a "Downloads" folder under the app's data folder, see OBLEVEX_DATA_DIR).
// An empty suggested name means the user cancels (null). Each pick writes one line to standard output.
using Microsoft.Maui.Storage;
using Windows.Storage;

namespace Windows.Storage
{
    public sealed partial class StorageFile
    {
        internal StorageFile(string path) => Path = path;

        public string Path { get; }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}

namespace Windows.Storage.Pickers
{
    public sealed partial class FileSavePicker
    {
        public const string SaveDirVariable = "OBLEVEX_SAVE_DIR";

        public string SuggestedFileName { get; set; }

        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();

        public Task<StorageFile> PickSaveFileAsync()
        {
            var name = Path.GetFileName(SuggestedFileName ?? string.Empty);
            if (name.Length == 0)
            {
                Console.WriteLine("[FileSavePicker] cancelled: no file name");
                return Task.FromResult<StorageFile>(null);
            }

            var folder = Environment.GetEnvironmentVariable(SaveDirVariable) is { Length: > 0 } dir
                ? dir
                : Path.Combine(FileSystemImplementation.Root, "Downloads");
            var path = Path.Combine(Directory.CreateDirectory(folder).FullName, name);
            Console.WriteLine($"[FileSavePicker] save as {path}");
            return Task.FromResult(new StorageFile(path));
        }
    }
}

// The real extension sits in System.IO; it is put in the namespace the caller imports for it, so that
// `using System.Runtime.InteropServices.WindowsRuntime;` resolves.
namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static partial class WindowsRuntimeStorageExtensions
    {
        /// <summary>Opens the file for writing, replacing what it held.</summary>
        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file) =>
            Task.FromResult<Stream>(new FileStream(file.Path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true));
    }
}
