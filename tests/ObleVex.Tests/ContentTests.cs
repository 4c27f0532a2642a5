/*
 * Checks the stored-content features on files that each test writes to disk and uploads through
 * the app's own Upload page with AppFixture.UploadAsync. xUnit builds the class anew for every
 * test. InitializeAsync therefore gives each test a newly signed-in account and its own temporary
 * folder, and DisposeAsync logs out and deletes that folder. SearchAsync types a query in the
 * search chat and reads the result cards back out of SearchViewModel's messages. Previews, tags,
 * downloads and deletes then start from those cards.
 */
using System.Reflection;
using LannoTro.Controls;
using LannoTro.Models;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Graphics.Extensions;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using SkiaSharp;
using Xunit;

namespace ObleVex.Tests;

/// <summary>
/// The stored-content jobs (issue 8) on files stored through the program's own upload: search typed and dictated,
/// all results with paging and category filters, preview, metadata, tags, download, delete.
/// </summary>
[Collection("app")]
public sealed class ContentTests(AppFixture app) : IAsyncLifetime
{
    private readonly string _dir = Directory.CreateTempSubdirectory("oblevex-content-").FullName;
    /// <summary>
    /// Resolved from the container on each access, never held by the test.
    /// </summary>
    private SearchViewModel Vm => app.Get<SearchViewModel>();
    /// <summary>
    /// Kept so the last test can end this user's sessions on the server.
    /// </summary>
    private string _username;

    public async Task InitializeAsync()
    {
        (_username, _) = await app.SignInNewAsync();
    }

    public async Task DisposeAsync()
    {
        await app.LogOutAsync();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// A 64 × 48 PNG; the preview and metadata tests check this size.
    /// </summary>
    private string Png(string name) => TestFiles.Png(_dir, name, 64, 48);

    private string Text(string name) => TestFiles.Text(_dir, name);

    /// <summary>One second of 8 kHz mono PCM silence.</summary>
    private string Wav(string name)
    {
        string path = Path.Combine(_dir, name);
        using var w = new BinaryWriter(File.Create(path));
        // For 8000 Hz, one channel and 16-bit samples: byte rate 8000 × 1 × 2 = 16000 and block
        // align 2. The data is 16000 zero bytes, one second. The RIFF size is 36 + 16000 because
        // the header is 44 bytes and RIFF excludes its first 8.
        w.Write("RIFF"u8); w.Write(36 + 16000); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(16000); w.Write(new byte[16000]);
        return path;
    }

    /// <summary>
    /// Only the result cards, in chat order. SearchAsync clears the chat first, so these belong to
    /// the latest search.
    /// </summary>
    private List<SearchResultItem> Cards => Vm.Messages.Where(m => m.Kind == ChatMessageKind.ResultCard).Select(m => m.Result).ToList();

    private bool Said(string key) => Vm.Messages.Any(m => m.ResourceKey == key);

    /// <summary>Types the words in the search page's composer and sends them, as the page does.</summary>
    private async Task<List<SearchResultItem>> SearchAsync(string words)
    {
        // Navigates only if another page is on show. The chat is cleared before typing so that
        // earlier cards cannot satisfy later checks.
        if (Shell.Current.CurrentPage is not SearchView)
            await Shell.Current.GoToAsync("//Search");
        Vm.Messages.Clear();
        Vm.EntryText = words;
        await Vm.SendMessageCommand.ExecuteAsync(null);
        return Cards;
    }

    [Fact]
    public async Task Search_TypedThenDictated_ShowsResultCards()
    {
        await app.UploadAsync("holiday sea", Png("beach.png"), Text("diary.txt"));
        await app.UploadAsync("work", Text("minutes.txt"));

        // In Words.SearchQuery, "holiday photos" yields only the tag holiday, which both files of
        // the first upload carry. Card order is not asserted, hence Order().
        Assert.Equal(new[] { "beach.png", "diary.txt" }, (await SearchAsync("holiday photos")).Select(r => r.FileName).Order());
        Assert.True(Vm.Messages.First().Kind == ChatMessageKind.UserText);

        Vm.Messages.Clear();
        // The dictated sentence is supplied through OBLEVEX_SPEECH_TEXT. Words.SearchQuery keeps
        // only "work", since "my" and "files" are stop words. Cards arrive after the stop command,
        // hence the wait.
        Environment.SetEnvironmentVariable("OBLEVEX_SPEECH_TEXT", "my work files");
        await Vm.StartListeningCommand.ExecuteAsync(null);
        await Vm.StopListeningCommand.ExecuteAsync(null);
        await AppFixture.Until(() => Cards.Count == 1);
        Assert.Equal("minutes.txt", Cards.Single().FileName);
    }

    [Fact]
    public async Task ResultsGrid_PagesAndFiltersAllResults()
    {
        // 1 image plus 24 text files, 25 in all. The chat shows 3 cards and a link, and the grid's
        // first page holds 24, so one more load reaches 25 and ends HasMoreResults.
        await app.UploadAsync("invoice", [Png("scan.png"), .. Enumerable.Range(1, 24).Select(i => Text($"invoice{i}.txt"))]);
        await SearchAsync("invoice");
        Assert.Equal(3, Cards.Count);
        var link = Vm.Messages.Single(m => m.Kind == ChatMessageKind.ResultsSummaryLink);

        // The "view all results" link of the chat.
        Vm.PrepareResultsGridNavigation(link.SearchTags, link.Filters);
        // Suppressing the next cleanup is what lets the return with ".." below still find the
        // three cards.
        Vm.SuppressNextCleanup();
        await Shell.Current.GoToAsync("ResultsGrid");
        var grid = app.Get<ResultsGridViewModel>();
        await AppFixture.Until(() => grid.VisibleResults.Count == 24 && !grid.IsLoadingFiles);
        Assert.True(grid.HasMoreResults);
        await grid.LoadMoreCommand.ExecuteAsync(null);
        Assert.Equal(25, grid.VisibleResults.Count);
        Assert.False(grid.HasMoreResults);

        grid.OpenFilterOverlayCommand.Execute(null);
        grid.IsDocumentsEnabled = false;
        await grid.CloseFilterOverlayCommand.ExecuteAsync(null);
        Assert.Equal("scan.png", grid.VisibleResults.Single().FileName);

        await Shell.Current.GoToAsync("..");
        Assert.IsType<SearchView>(Shell.Current.CurrentPage);
        Assert.Equal(3, Cards.Count);
    }

    [Fact]
    public async Task Preview_ImageAudio_ElseMetadataCard()
    {
        await app.UploadAsync("party", Png("cake.png"), Wav("song.wav"), Text("guests.txt"));
        var found = await SearchAsync("party");
        // Built off any page. Images allow landscape, audio does not.
        var overlay = new MediaPreviewOverlay();

        var image = await Vm.LoadPreviewAsync(found.Single(r => r.FileName == "cake.png"));
        Assert.Equal(MediaPreviewKind.Image, image.Kind);
        using (var bitmap = SKBitmap.Decode(image.MediaData))
            Assert.Equal((64, 48), (bitmap.Width, bitmap.Height));
        overlay.ShowContent(image);
        Assert.True(overlay.IsVisible && overlay.AllowsLandscape);

        var audio = await Vm.LoadPreviewAsync(found.Single(r => r.FileName == "song.wav"));
        Assert.Equal(MediaPreviewKind.Audio, audio.Kind);
        // Audio previews carry the file's bytes unchanged, here the 44 + 16000 = 16044-byte WAV.
        Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "song.wav")), audio.MediaData);
        overlay.ShowContent(audio);
        Assert.False(overlay.AllowsLandscape);

        var card = await Vm.LoadPreviewAsync(found.Single(r => r.FileName == "guests.txt"));
        Assert.Equal(MediaPreviewKind.Metadata, card.Kind);
        overlay.ShowContent(card);
        Assert.True(overlay.IsVisible);
    }

    [Fact]
    public async Task Metadata_ShowsTheUploadedFileMetadata()
    {
        await app.UploadAsync("garden", Png("rose.png"));
        var preview = Vm.BuildMetadataPreview((await SearchAsync("garden")).Single());
        Assert.Equal(MediaPreviewKind.Metadata, preview.Kind);
        Assert.Contains(preview.MetadataItems, m => m.Value == "64");
        Assert.Contains(preview.MetadataItems, m => m.Value == "48");
    }

    [Fact]
    public async Task Tags_EditedAndSaved_ThenFoundByANewSearch()
    {
        await app.UploadAsync("recipe", Text("pasta.txt"));
        var editor = await Vm.LoadTagsPreviewAsync((await SearchAsync("recipe")).Single());
        // The tag typed at upload is a user tag, while "pasta" comes from the file name as an
        // automatic tag.
        Assert.Equal(new[] { "recipe" }, editor.UserTags);
        Assert.Contains("pasta", editor.AutomaticTags);
        new TagsOverlay().ShowContent(editor);

        // Saving replaces the user tags. "dinner" now finds the file, and "recipe", no longer a
        // stored tag or part of a name, is not understood.
        Assert.True(await editor.SaveAsync(["dinner"]));
        Assert.Equal("pasta.txt", (await SearchAsync("dinner")).Single().FileName);
        Assert.False(Said("UI_ChatNotUnderstaningMessageText"));
        await SearchAsync("recipe");
        Assert.True(Said("UI_ChatNotUnderstaningMessageText"));
    }

    [Fact]
    public async Task Download_SavesTheUploadedBytes()
    {
        string photo = Png("mountain.png"), saveDir = Path.Combine(_dir, "saved");
        Environment.SetEnvironmentVariable("OBLEVEX_SAVE_DIR", saveDir);
        await app.UploadAsync("trip", photo);
        var item = (await SearchAsync("trip")).Single();

        await Vm.DownloadCommand.ExecuteAsync(item);
        await AppFixture.Until(() => !item.IsDownloading);
        Environment.SetEnvironmentVariable("OBLEVEX_SAVE_DIR", null);
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(saveDir, "mountain.png")));
        Assert.Equal(1d, item.DownloadProgress);

        // The card's download icon, unloaded and loaded again (list recycling), still follows a download: its ring
        // at a quarter is a quarter arc, drawn clockwise from the top.
        var icon = new DownloadIconView { Result = item };
        // VisualElement's non-public SetLoaded loads, unloads and reloads the icon as list
        // recycling would. Progress set afterwards must still reach its drawable.
        foreach (var loaded in new[] { true, false, true })
            typeof(VisualElement).GetMethod("SetLoaded", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(icon, [loaded]);
        (item.IsDownloading, item.DownloadProgress) = (true, 0.25);
        var ring = AppFixture.Field<CircularProgressDrawable>(icon, "_drawable");
        await AppFixture.Until(() => ring.Progress == 0.25);
        var canvas = DispatchProxy.Create<ICanvas, ArcCanvas>();
        // In ICanvas.DrawArc the arguments at 4, 5 and 6 are start angle, end angle and clockwise.
        // A quarter of progress must sweep 0.25 × 360 = 90 degrees.
        ring.Draw(canvas, new RectF(0, 0, 32, 32));
        var arc = ((ArcCanvas)(object)canvas).Arcs.Single();
        Assert.Equal(90f, GeometryUtil.GetSweep((float)arc[4], (float)arc[5], (bool)arc[6]));
    }

    /// <summary>A canvas that keeps the arguments of each arc drawn on it and draws nothing.</summary>
    public class ArcCanvas : DispatchProxy
    {
        public List<object[]> Arcs { get; } = [];

        /// <summary>
        /// Every ICanvas call made on the proxy arrives here. Only DrawArc's arguments are kept,
        /// and all calls answer null.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(ICanvas.DrawArc))
                Arcs.Add(args);
            return null;
        }
    }

    [Fact]
    public async Task Delete_RemovesTheCard_AndANewSearchNoLongerFindsIt()
    {
        await app.UploadAsync("bills", Text("gas.txt"), Text("power.txt"));
        var gas = (await SearchAsync("bills")).Single(r => r.FileName == "gas.txt");

        Assert.True(await Vm.DeleteResultAsync(gas));
        Assert.DoesNotContain(gas, Cards);
        Assert.Equal("power.txt", (await SearchAsync("bills")).Single().FileName);
    }

    [Fact]
    public async Task ErrorPaths_EmptyQuery_NothingFound_PreviewFails()
    {
        await app.UploadAsync("concert", Png("stage.png"), Wav("live.wav"));

        // Empty query: nothing to send, typed or dictated.
        await SearchAsync("");
        Vm.EntryText = "   ";
        Assert.False(Vm.SendMessageCommand.CanExecute(null));
        Environment.SetEnvironmentVariable("OBLEVEX_SPEECH_TEXT", "");
        await Vm.StartListeningCommand.ExecuteAsync(null);
        await Vm.StopListeningCommand.ExecuteAsync(null);
        Assert.True(Said("UI_ChatNotUnderstaningMessageText"));
        Assert.DoesNotContain(Vm.Messages, m => m.Kind == ChatMessageKind.UserText);

        // A known tag in a period with no upload: the filter pill, then "nothing found".
        Assert.Empty(await SearchAsync("concert 2001"));
        Assert.True(Said("UI_ChatContentNotFoundText"));
        Assert.Single(Vm.Messages, m => m.Kind == ChatMessageKind.SearchFilterPills);

        // The page left while the query is read (the chat is cleared): the search ends there, without a fault.
        await AppFixture.OnUiThread(async () =>
        {
            Vm.EntryText = "concert 2001";
            var send = Vm.SendMessageCommand.ExecuteAsync(null);
            await Shell.Current.GoToAsync("//Upload");
            await send;
        });
        Assert.Empty(Vm.Messages);

        // Preview of a file deleted meanwhile: no preview (the overlay closes), image and media alike.
        var found = await SearchAsync("concert");
        foreach (var item in found)
        {
            // The file is deleted through the service directly, so the preview that follows finds
            // nothing and gives null, for the image and the audio file alike.
            await app.Get<IResultContentService>().DeleteContentAsync(item);
            Assert.Null(await Vm.LoadPreviewAsync(item));
        }

        // The session ended elsewhere: the search hands the refusal to the error handler, which signs out.
        lock (app.Store.Gate) app.Store.EndSessions(app.Store.UserByName(_username), "SESSION_REVOKED");
        await SearchAsync("concert");
        Assert.IsType<LoginView>(Shell.Current.CurrentPage);
        Assert.Empty(Vm.Messages);
    }
}
