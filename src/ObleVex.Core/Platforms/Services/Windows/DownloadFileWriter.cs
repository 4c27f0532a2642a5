/*
 * Asks the user for a save location through the Windows save dialog, then copies the source stream
 * into the chosen file and reports progress as it goes. The dialog runs on the UI thread, and the
 * copy continues off it once a file is chosen. The method returns false if the dialog is cancelled
 * and true once the source stream is exhausted. If the copy fails, it tries to delete the partial
 * file and then rethrows the original error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using ObleVex.Core.Services;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace ObleVex.Core.Platforms.Services.Windows
{
    public class DownloadFileWriter : IDownloadFileWriter
    {
        public async Task<bool> SaveAsync(string fileName, Stream sourceStream, long totalBytes, Action<long, long> progressCallback, CancellationToken cancellationToken)
        {
            // 🔹 Apertura picker e MainThread per file picker
            StorageFile file = await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Assumes the first MAUI window exists and has a native WinUI window behind it;
                // the null-forgiving operators add no checks, so a missing window or handler
                // throws here.
                var window = (Microsoft.UI.Xaml.Window)Application.Current!.Windows[0]!.Handler!.PlatformView!;
                var hwnd = WindowNative.GetWindowHandle(window);

                FileSavePicker savePicker = new();
                // A desktop app must give the picker its owner window handle before
                // PickSaveFileAsync is called.
                InitializeWithWindow.Initialize(savePicker, hwnd);
                savePicker.SuggestedFileName = fileName;

                var extension = Path.GetExtension(fileName);
                // Adds a single choice. "report.pdf" uses ".pdf" as both label and filter, while a
                // name with no extension gets the "Tutti i file" label and ".".
                savePicker.FileTypeChoices.Add(
                    string.IsNullOrEmpty(extension) ? "Tutti i file" : extension,
                    new List<string> { string.IsNullOrEmpty(extension) ? "." : extension }
                );

                return await savePicker.PickSaveFileAsync();
            });

            // A null file means the dialog was dismissed, so no file is created.
            if (file == null) return false;

            try
            {
                // 🔹 Streaming asincrono dal sourceStream al file
                using var destStream = await file.OpenStreamForWriteAsync().ConfigureAwait(false);

                byte[] buffer = new byte[128 * 1024]; // Buffer 128KB
                long totalRead = 0;
                int read;

                // A read may return fewer than 128 KB, so only the first read bytes are written
                // and counted.
                while ((read = await sourceStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    await destStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                    totalRead += read;
                    // The total is passed through unchanged. For example, after two full reads the
                    // callback gets (262144, totalBytes).
                    progressCallback(totalRead, totalBytes);
                }

                return true;
            }
            catch (Exception)
            {
                // Deletion errors are swallowed so that the throw rethrows the copy error with its
                // original stack.
                try { await file.DeleteAsync(); } catch { } // Cleanup in caso di errore
                throw;
            }
        }
    }
}
