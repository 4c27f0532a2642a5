using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Languages;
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
/// The core rules the upload, search and statistics jobs rest on, through the core's own services.
/// </summary>
public sealed class CoreTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oblevex-tests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string WritePng(string name, int width, int height) => TestFiles.Png(_dir, name, width, height);

    [Fact]
    public async Task MetadataService_reads_image_pdf_and_archive()
    {
        var service = new MetadataService();

        var image = await service.AnalyzeFileAsync(WritePng("photo.PNG", 64, 32));
        Assert.Equal(FileTypeGroup.Image, image.Group);
        Assert.Equal("png", image.Extension);
        Assert.Equal("64", image.ExtendedMetadata["PNG-IHDR_ImageWidth"]);

        string pdfPath = Path.Combine(_dir, "report.pdf");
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
        Assert.Equal(2, document.ExtendedMetadata["PageCount"]);

        string zipPath = Path.Combine(_dir, "bundle.zip");
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("a.txt", "alpha"), ("dir/b.txt", "bravo!") })
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
        }
        var archive = await service.AnalyzeFileAsync(zipPath);
        Assert.Equal(FileTypeGroup.Others, archive.Group);
        Assert.Equal(2, archive.ExtendedMetadata["ArchiveFileCount"]);
        Assert.Equal(11L, archive.ExtendedMetadata["TotalUncompressedSize"]);
    }

    [Fact]
    public async Task ThumbnailService_makes_both_tiers_and_none_for_an_unreadable_file()
    {
        IThumbnailService service = new ObleVex.Core.Graphics.Services.ThumbnailService();

        var (tiny, full) = await service.GeneratePreviewsAsync(WritePng("wide.png", 3000, 1500), "id-1");
        Assert.Equal((200, 100), (tiny.Width, tiny.Height));
        Assert.Equal((1920, 960), (full.Width, full.Height));
        Assert.Equal("image/webp", full.MimeType);
        Assert.Equal("id-1", tiny.UuidContent);
        using (var codec = SKCodec.Create(new MemoryStream(tiny.ThumbnailData)))
            Assert.Equal(SKEncodedImageFormat.Webp, codec.EncodedFormat);

        string fake = Path.Combine(_dir, "fake.jpg");
        File.WriteAllText(fake, "not an image");
        Assert.Equal((null, null), await service.GeneratePreviewsAsync(fake));
    }

    private static LoginService LoginServiceOn(int port)
    {
        var services = new ServiceCollection();
        services.AddHttpClient("StandardApiClient", c => c.BaseAddress = new Uri($"http://127.0.0.1:{port}/"));
        var factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        return new LoginService(factory, new ConnectivityProvider());
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Theory]
    [InlineData(500, "", ServiceErrorKind.RequestRejected, "ERROR_HTTP_GENERIC")]
    [InlineData(401, "{\"RETCODE\":-401,\"RETCODE_CONSTANT\":\"SESSION_REPLACED\"}", ServiceErrorKind.AuthenticationRequired, "SESSION_REPLACED")]
    public async Task Login_turns_an_http_failure_into_the_kind_the_app_handles(int status, string body, ServiceErrorKind kind, string constant)
    {
        int port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var server = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            Assert.Equal("/User/Login", context.Request.Url!.AbsolutePath);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        });

        var result = await LoginServiceOn(port).Login(AppConstants.AUID, "alice", "secret");
        await server;

        Assert.True(result.IsTechnicalError);
        Assert.Equal(kind, result.ErrorKind);
        Assert.Equal(constant, result.RetCodeConstant);
    }

    [Fact]
    public async Task Login_with_nothing_listening_is_service_unavailable_with_the_endpoint_code()
    {
        var result = await LoginServiceOn(FreePort()).Login(AppConstants.AUID, "alice", "secret");

        Assert.Equal(ServiceErrorKind.ServiceUnavailable, result.ErrorKind);
        Assert.Equal(-3, result.RetCode);
    }

    [Fact]
    public void Trend_and_category_figures()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal("0 Byte", new ActivityTrend().FormattedTotalWeight);
        Assert.Equal("1.50 MB", new ActivityTrend { TotalWeight = 1_572_864 }.FormattedTotalWeight);

        var images = new CategoryStatistics { Category = "Image", AbsoluteValue = 1234 };
        Assert.Equal(Language.GlobalStatisticsImageCategoryText, ((IDonutChartItem)images).DisplayLabel);
        Assert.False(string.IsNullOrEmpty(images.DisplayName));
        Assert.Contains("1,234", ((IDonutChartItem)images).ValueDisplay);
    }
}
