/*
 * Exercises three core services directly: the metadata reader on a PDF and a zip built on the
 * spot, the thumbnail generator on a wide image and on a text file with an image extension, and
 * the login service against a local HTTP listener that answers with a server error. Each test
 * writes its inputs under a temporary directory owned by the class instance and removed in
 * Dispose.
 */
using System.IO.Compression;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Constants;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Platforms.Services;
using ObleVex.Core.Services;
using PdfSharp.Pdf;
using SkiaSharp;
using Xunit;

namespace ObleVex.Tests;

/// <summary>
/// The core rules the upload, search and statistics jobs rest on, through the core's own services (images'
/// metadata: see the upload and metadata jobs).
/// </summary>
public sealed class CoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test method, so each test gets its own fresh directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("oblevex-tests-").FullName;

    /// <summary>
    /// The recursive flag removes the generated PDF, zip and images along with the directory.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task MetadataService_reads_pdf_and_archive()
    {
        var service = new MetadataService();

        string pdfPath = Path.Combine(_dir, "report.pdf");
        // The using block saves and disposes the document before AnalyzeFileAsync opens the file.
        using (var pdf = new PdfDocument())
        {
            pdf.Info.Title = "Quarterly report";
            pdf.AddPage();
            pdf.AddPage();
            pdf.Save(pdfPath);
        }
        var document = await service.AnalyzeFileAsync(pdfPath);
        Assert.Equal(FileTypeGroup.Document, document.Group);
        Assert.Equal("Quarterly report", document.ExtendedMetadata["Title"]);
        // The two AddPage calls above are what make PageCount 2.
        Assert.Equal(2, document.ExtendedMetadata["PageCount"]);

        string zipPath = Path.Combine(_dir, "bundle.zip");
        // The archive must be disposed before it is analysed, because ZipArchive writes its
        // central directory on disposal.
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("a.txt", "alpha"), ("dir/b.txt", "bravo!") })
            {
                // Disposing the writer closes each entry's stream before the next CreateEntry,
                // which Create mode requires.
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
        }
        var archive = await service.AnalyzeFileAsync(zipPath);
        Assert.Equal(FileTypeGroup.Others, archive.Group);
        Assert.Equal(2, archive.ExtendedMetadata["ArchiveFileCount"]);
        // 11 is 5 bytes for "alpha" plus 6 for "bravo!", since StreamWriter writes these ASCII
        // characters as one UTF-8 byte each.
        Assert.Equal(11L, archive.ExtendedMetadata["TotalUncompressedSize"]);
    }

    [Fact]
    public async Task ThumbnailService_makes_both_tiers_and_none_for_an_unreadable_file()
    {
        IThumbnailService service = new ObleVex.Core.Graphics.Services.ThumbnailService();

        // Both tiers keep the 2:1 ratio of the 3000 by 1500 input: 200 by 100, and 1920 by
        // 1500*1920/3000 = 960.
        var (tiny, full) = await service.GeneratePreviewsAsync(TestFiles.Png(_dir, "wide.png", 3000, 1500), "id-1");
        Assert.Equal((200, 100), (tiny.Width, tiny.Height));
        Assert.Equal((1920, 960), (full.Width, full.Height));
        Assert.Equal("image/webp", full.MimeType);
        Assert.Equal("id-1", tiny.UuidContent);
        // Decoding the bytes checks that the tiny tier really is WebP, not only labelled so.
        using (var codec = SKCodec.Create(new MemoryStream(tiny.ThumbnailData)))
            Assert.Equal(SKEncodedImageFormat.Webp, codec.EncodedFormat);

        string fake = Path.Combine(_dir, "fake.jpg");
        File.WriteAllText(fake, "not an image");
        // A file whose content is not an image yields a pair of nulls rather than an exception.
        Assert.Equal((null, null), await service.GeneratePreviewsAsync(fake));
    }

    /// <summary>(An ended session, 401, and no server at all: see the sign-in, content, status and start tests.)</summary>
    [Fact]
    public async Task Login_turns_a_server_error_into_a_rejected_request()
    {
        int port = AppFixture.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The server task accepts exactly one request, checks its path and answers 500.
        var server = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            Assert.Equal("/User/Login", context.Request.Url!.AbsolutePath);
            context.Response.StatusCode = 500;
            context.Response.Close();
        });
        var services = new ServiceCollection();
        // The named client is pointed at the local listener so the login request lands there.
        services.AddHttpClient("StandardApiClient", c => c.BaseAddress = new Uri($"http://127.0.0.1:{port}/"));
        var login = new LoginService(services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>(), new ConnectivityProvider());

        var result = await login.Login(AppConstants.AUID, "alice", "secret");
        // Awaiting the server task surfaces a failed path assertion raised inside it.
        await server;

        Assert.True(result.IsTechnicalError);
        Assert.Equal(ServiceErrorKind.RequestRejected, result.ErrorKind);
        Assert.Equal("ERROR_HTTP_GENERIC", result.RetCodeConstant);
    }
}
