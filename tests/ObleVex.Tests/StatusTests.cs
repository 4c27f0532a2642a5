using LannoTro;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Graphics.Drawables;
using ObleVex.Core.Helpers;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using ObleVexServer;
using Xunit;
using static ObleVex.Tests.AppFixture;

namespace ObleVex.Tests;

/// <summary>
/// The status jobs (issue 10): storage consumption, alerts, global, trends and tag statistics (each opened from
/// the statistics hub), their figures computed by the server replacement from files the program itself stored.
/// </summary>
[Collection("app")]
public class StatusTests(AppFixture app)
{
    [Fact]
    public Task Consumption_ShowsTheBarOfTheStoredBytes() => AppFixture.OnUiThread(async () =>
    {
        // Each test signs in a new user, so the stored files and figures start from nothing. The
        // finally block logs out for the next test.
        await app.SignInNewAsync();
        await StoreAsync("photo.jpg", 300_000, "sea");
        try
        {
            var vm = await OpenAsync<ConsumptionViewModel>("//Consumption", v => !v.IsBusy && v.IsDataReady);

            // The free 1 GB pool: used part and residual part; the legend adds the space still available.
            Assert.Equal([300_000, Store.GiB - 300_000], vm.StorageCard.Drawable.Statistics.Select(s => s.TotalWeight));
            Assert.Equal(ByteSizeFormatter.Format(Store.GiB - 300_000), vm.StorageCard.FreeValueDisplay);
            Assert.Equal(2, vm.StorageCard.Items.Count);
            Assert.False(vm.HasOverQuota);
            Draw(vm.StorageCard.Drawable);
        }
        finally { await app.LogOutAsync(); }
    });

    [Fact]
    public Task Alerts_BadgeAfterSignIn_ListOpensConsumption() => AppFixture.OnUiThread(async () =>
    {
        await app.SignInNewAsync();
        try
        {
            // The shell refreshes the count on entering the signed-in phase: the welcome alert marks the flyout item.
            await AppFixture.Until(() => app.Get<IAlertsCountService>().HasAlerts);
            // The private flyout item is read by reflection, so renaming the field "AlertsItem"
            // breaks this line.
            Assert.EndsWith("🔴", Field<FlyoutItem>(Shell.Current, "AlertsItem").Title);

            // A new user has exactly one alert, the welcome one, so Single is expected to succeed.
            var vm = await OpenAsync<AlertsViewModel>("//Alerts", v => v.Alerts.Count > 0 && !v.IsLoadingAlerts);
            Assert.Equal("Welcome to ObleVex.", vm.Alerts.Single().MessageBody);

            await vm.ConsumptionCommand.ExecuteAsync(null);
            await AppFixture.Until(() => Shell.Current.CurrentPage is ConsumptionView { BindingContext: ConsumptionViewModel { IsBusy: false } });
        }
        finally { await app.LogOutAsync(); }
    });

    [Fact]
    public Task GlobalStatistics_DonutPerCategory_PillsPerExtension() => AppFixture.OnUiThread(async () =>
    {
        await app.SignInNewAsync();
        await StoreAsync("photo.jpg", 100_000, "sea");
        await StoreAsync("scan.png", 50_000, "sea");
        await StoreAsync("song.mp3", 70_000, "music");
        await StoreAsync("notes.txt", 10_000, "work");
        try
        {
            var vm = await FromHubAsync<GlobalStatisticsViewModel>(h => h.NavigateToGlobalStatisticsCommand, v => !v.IsBusy && v.DonutCard.Items.Count > 0);

            var images = vm.DonutCard.Items.Single(i => i.DisplayLabel == Language.GlobalStatisticsImageCategoryText);
            // The image category holds jpg and png: 2 files weighing 100_000 + 50_000 = 150_000.
            Assert.Equal((2, 150_000), (images.AbsoluteValue, images.TotalWeight));
            // Three categories: images, audio/video (the mp3) and text (the txt).
            Assert.Equal(3, vm.DonutCard.Drawable.Statistics.Count);
            // The centre shows the total of all four files: 100_000 + 50_000 + 70_000 + 10_000 =
            // 230_000.
            Assert.Equal(ByteSizeFormatter.Format(230_000), vm.DonutCard.CenterValueDisplay);
            Draw(vm.DonutCard.Drawable);

            vm.SelectImagesCommand.Execute(null);
            // Sorted because the order of the extension pills is not part of the check.
            Assert.Equal(["jpg", "png"], vm.DonutCard.Items.Select(i => i.DisplayLabel).Order());
            vm.SelectAudioVideoCommand.Execute(null);
            // Only song.mp3 is in audio/video, so a single pill of 70_000.
            Assert.Equal(70_000, vm.DonutCard.Items.Single().TotalWeight);
            Draw(vm.DonutCard.Drawable);
        }
        finally { await app.LogOutAsync(); }
    });

    [Fact]
    public Task TrendsStatistics_UploadsAndDownloadsPerGrain() => AppFixture.OnUiThread(async () =>
    {
        await app.SignInNewAsync();
        var id = await StoreAsync("photo.jpg", 20_000, "sea");
        await StoreAsync("song.mp3", 20_000, "music");
        // One download of the stored photo. Against two uploads, it gives the 2 uploads and 1
        // download summed below.
        var download = await app.Get<IContentTransferService>().DownloadContentAsync(
            new DownloadRequest { Keyauth = app.Session.UniqueId, BlobName = id, OriginalFileName = "photo.jpg", MimeType = "image/jpeg" });
        using (var copy = new MemoryStream())
        {
            await download.FileStream.CopyToAsync(copy);
            // The stream is read to the end, so the whole content comes back.
            Assert.Equal(20_000, copy.Length);
        }
        try
        {
            var vm = await FromHubAsync<TrendsStatisticsViewModel>(h => h.NavigateToTemporalStatisticsCommand, v => v.IsDataReady);

            Assert.Equal($"{DateTime.UtcNow.Year}", vm.PeriodLabel);  // the year grain first
            var now = DateTime.UtcNow;
            // Slots per grain: 12 months in the year, the current month's days, 7 days in the
            // week, 24 hours in the day. Each grain holds the same 2 uploads and 1 download.
            foreach (var (select, slots) in new[] { (vm.SelectYearCommand, 12), (vm.SelectMonthCommand, DateTime.DaysInMonth(now.Year, now.Month)), (vm.SelectWeekCommand, 7), (vm.SelectDayCommand, 24) })
            {
                select.Execute(null);
                var entries = vm.LineChartCard.Drawable.Entries;
                Assert.Equal((slots, 2f, 1f), (entries.Count, entries.Sum(e => e.Upload), entries.Sum(e => e.Download)));
                Draw(vm.LineChartCard.Drawable);
            }
        }
        finally { await app.LogOutAsync(); }
    });

    [Fact]
    public Task TagStatistics_WordCloudOfTheUploadedTags() => AppFixture.OnUiThread(async () =>
    {
        await app.SignInNewAsync();
        // "sea sun" gives two tags. With the second file, "sea" is used twice and "sun" once.
        await StoreAsync("photo.jpg", 20_000, "sea sun");
        await StoreAsync("scan.png", 20_000, "sea");
        try
        {
            var vm = await FromHubAsync<TagStatisticsViewModel>(h => h.NavigateToTagStatisticsCommand, v => v.IsDataReady);

            Assert.Equal($"{DateTime.UtcNow.Year}", vm.PeriodLabel);
            var words = Words(vm.Drawable);
            Assert.Equal((2, 1), (words.Single(w => w.TagWord == "sea").UsageCount, words.Single(w => w.TagWord == "sun").UsageCount));
            Draw(vm.Drawable);
        }
        finally { await app.LogOutAsync(); }
    });

    [Fact]
    public Task ErrorPaths_NoDataYet_AndAFailedCall() => AppFixture.OnUiThread(async () =>
    {
        var (username, _) = await app.SignInNewAsync();
        try
        {
            // No file stored yet: the donut and the word cloud show their empty state.
            var global = await FromHubAsync<GlobalStatisticsViewModel>(h => h.NavigateToGlobalStatisticsCommand, v => !v.IsBusy);
            Assert.False(global.DonutCard.HasData);
            Draw(global.DonutCard.Drawable);
            // Back to the hub, so the relative route "TagStatistics" resolves from there.
            await Shell.Current.GoToAsync("..");
            var tags = await OpenAsync<TagStatisticsViewModel>("TagStatistics", v => v.IsDataReady);
            Assert.Empty(Words(tags.Drawable));
            Draw(tags.Drawable);

            // A failed call: the session was ended on the server; the page's call is refused and the user is sent to Login.
            await Shell.Current.GoToAsync("..");
            // Store access here always goes under Store.Gate. Ending the user's sessions makes the
            // page's next call refused.
            lock (app.Store.Gate) app.Store.EndSessions(app.Store.UserByName(username), "SESSION_REVOKED");
            await Shell.Current.GoToAsync("TrendsStatistics");
            // Taken right after navigation, before the refusal sends the user to Login.
            var refused = (TrendsStatisticsViewModel)Shell.Current.CurrentPage.BindingContext;
            // Both conditions are needed: the view model ends its load (IsDataReady) even when the
            // call is refused.
            await AppFixture.Until(() => Shell.Current.CurrentPage is LoginView && refused.IsDataReady);
            Assert.Empty(refused.LineChartCard.Drawable.Entries);
            // Being sent to Login clears the session id to the empty Guid.
            Assert.Equal(Guid.Empty.ToString(), app.Session.UniqueId);
        }
        finally { await app.LogOutAsync(); }
    });

    // ---------------- helpers ----------------

    /// <summary>Stores a file through the core's own transfer service; answers the content id.</summary>
    private async Task<string> StoreAsync(string name, int length, string tags)
    {
        // A new directory per call lets the same file name be stored more than once, while the
        // server still sees the plain name.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var bytes = new byte[length];
        // Random content, so files of equal length still differ.
        Random.Shared.NextBytes(bytes);
        await File.WriteAllBytesAsync(path, bytes);
        var result = await app.Get<IContentTransferService>().UploadFileAsync(app.Session.UniqueId, tags, new UploadFileItem { FileInfo = new FileInfo(path) }, null);
        // RetCode 1 is the accepted upload. ReturnedTextValue is then the content id that
        // downloads use as BlobName.
        Assert.Equal(1, result.RetCode);
        return result.ReturnedTextValue;
    }

    /// <summary>The statistics hub, then one of its pages through the hub's command, loaded.</summary>
    private static async Task<T> FromHubAsync<T>(Func<StatisticsViewModel, CommunityToolkit.Mvvm.Input.IAsyncRelayCommand> command, Func<T, bool> ready)
    {
        // The absolute route resets the navigation stack. The hub needs no loaded data, so its
        // readiness is always true.
        var hub = await OpenAsync<StatisticsViewModel>("//Statistics", _ => true);
        await command(hub).ExecuteAsync(null);
        // Waits until the shown page is bound to a T that reports ready; a page of another type
        // keeps waiting.
        await Until(() => Shell.Current.CurrentPage.BindingContext is T vm && ready(vm));
        return Vm<T>();
    }

    /// <summary>The words the word cloud was given (the drawable keeps them to itself).</summary>
    private static List<TagUsageStat> Words(WordCloudDrawable drawable) => Field<List<TagUsageStat>>(drawable, "_words");

    /// <summary>
    /// Draws a drawable as its GraphicsView would. Microsoft.Maui.Graphics has no rasterising canvas on net10.0
    /// (that one is Microsoft.Maui.Graphics.Skia, not served here): its own PictureCanvas is the drawing target.
    /// </summary>
    private static void Draw(IDrawable drawable) => drawable.Draw(new PictureCanvas(0, 0, 400, 300), new RectF(0, 0, 400, 300));
}
