using LannoTro.Models;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Maui.Controls;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using SkiaSharp;
using Xunit;

namespace ObleVex.Tests;

/// <summary>
/// The upload jobs (issue 9): files picked on this machine, tagged by text or voice, stored on the server replacement;
/// pause, stop and restart; the staged-files grid; the answers that hold or pause the queue.
/// </summary>
[Collection("app")]
public sealed class UploadTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// One directory per test instance, deleted with its files in DisposeAsync.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("oblevex-upload-").FullName;
    private ObleVexServer.User _user;
    private UploadViewModel Vm => app.Get<UploadViewModel>();

    public async Task InitializeAsync()
    {
        // xUnit builds a new instance per test, so each test has its own user. Stored() filters on
        // this user's id.
        _user = app.Store.UserByName((await app.SignInNewAsync()).Username);
    }

    public async Task DisposeAsync()
    {
        await app.LogOutAsync();
        Directory.Delete(_dir, true);
    }

    private string Png(string name) => TestFiles.Png(_dir, name, 320, 200);

    private string Text(string name) => TestFiles.Text(_dir, name);

    private List<ObleVexServer.Content> Stored()
    {
        lock (app.Store.Gate)
            return app.Store.Contents.Where(c => c.OwnerId == _user.Id).ToList();
    }

    /// <summary>
    /// Automatic tags are left out and the words sorted, so the comparisons ignore order.
    /// </summary>
    private static string[] UserTags(ObleVexServer.Content c) => c.Tags.Where(t => !t.IsAutomatic).Select(t => t.Word).Order().ToArray();

    private bool Said(string key) => Vm.Messages.Any(m => m.ResourceKey == key);

    /// <summary>
    /// Before the first progress message this falls back to an empty message, so reads such as
    /// IsPaused give the default instead of throwing.
    /// </summary>
    private ChatMessage UploadProgress => Vm.Messages.LastOrDefault(m => m.Kind == ChatMessageKind.UploadProgress) ?? new ChatMessage();

    /// <summary>Picks the files and types the tags, as the page would, up to the upload action.</summary>
    private async Task PickAndTagAsync(string tags, params string[] paths)
    {
        // The paths the picker receives, joined by Path.PathSeparator (';' on Windows, ':'
        // elsewhere).
        Environment.SetEnvironmentVariable("OBLEVEX_PICK_FILES", string.Join(Path.PathSeparator, paths));
        await Shell.Current.GoToAsync("//Upload");
        // Tags are typed only once the composer accepts input.
        await AppFixture.Until(() => Vm.IsComposerEnabled);
        Vm.EntryText = tags;
        await Vm.SendMessageCommand.ExecuteAsync(null);
    }

    /// <summary>Starts the upload and presses pause as soon as the first file is being sent.</summary>
    private Task StartUploadPausedAsync()
    {
        // The handlers are attached before the start, so the first "Uploading" is not missed. The
        // flag pauses only once, even if several files reach "Uploading".
        bool pressed = false;
        foreach (var file in Vm.SelectedFiles)
            file.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(UploadFileItem.UploadStep) && ((UploadFileItem)s).UploadStep == "Uploading" && !pressed)
                {
                    pressed = true;
                    Vm.TogglePauseUploadCommand.Execute(null);
                }
            };
        return Vm.StartUploadCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Upload_PickedFiles_StoredWithTagsByTextThenByVoice()
    {
        // Switched back after the upload, so the later tests send one file at a time.
        app.Get<UploadSettings>().SimultaneousFilesTransfer = true;
        string photo = Png("beach.png");
        UploadViewModel vm = null; // the parallel transfers hand their UI work to one UI thread, as on Windows
        await AppFixture.OnUiThread(async () => vm = await app.UploadAsync("holiday sea", photo, Text("notes.txt")));
        app.Get<UploadSettings>().SimultaneousFilesTransfer = false;

        Assert.Empty(vm.SelectedFiles);
        Assert.True(Said("UI_UploadCycleCompletedText"));
        var image = Stored().Single(c => c.Name == "beach.png");
        Assert.Equal(new[] { "holiday", "sea" }, UserTags(image));
        Assert.Equal((320, 200), (image.Full.Width, image.Full.Height));
        // The stored metadata keeps the PNG header's width as text.
        Assert.Contains("\"PNG-IHDR_ImageWidth\":\"320\"", image.Metadata);
        Assert.NotNull(image.Tiny);
        Assert.Equal(new[] { "holiday", "sea" }, UserTags(Stored().Single(c => c.Name == "notes.txt")));

        // Restart: the same photo again (already stored: associated, not sent) and a new file, tagged by voice.
        Environment.SetEnvironmentVariable("OBLEVEX_PICK_FILES", string.Join(Path.PathSeparator, photo, Text("list.txt")));
        await vm.RestartCycleAsync();
        // The photo was stored in the first cycle, so it is marked Duplicate rather than sent
        // again.
        Assert.Equal("Duplicate", vm.SelectedFiles.Single(f => f.FileName == "beach.png").UploadStep);
        vm.EntryText = "draft"; // typed, then removed: no tag left, the action is disabled until new tags come
        await vm.SendMessageCommand.ExecuteAsync(null);
        vm.RemoveTagCommand.Execute("draft");
        // The text the speech recognition hands back: two tags, "mountain" and "trip".
        Environment.SetEnvironmentVariable("OBLEVEX_SPEECH_TEXT", "mountain trip");
        await vm.StartListeningCommand.ExecuteAsync(null);
        await vm.StopListeningCommand.ExecuteAsync(null);
        await AppFixture.Until(() => vm.Messages.Any(m => m.Kind == ChatMessageKind.UploadAction && m.IsActionEnabled));
        await vm.StartUploadCommand.ExecuteAsync(null);

        // Worked numbers: beach.png, notes.txt and list.txt make 3. The duplicate adds no content,
        // but beach.png gains the voice tags.
        Assert.Equal(3, Stored().Count);
        Assert.Equal(new[] { "holiday", "mountain", "sea", "trip" }, UserTags(Stored().Single(c => c.Name == "beach.png")));
        Assert.Equal(new[] { "mountain", "trip" }, UserTags(Stored().Single(c => c.Name == "list.txt")));
    }

    [Fact]
    public async Task Upload_Paused_ThenStopped_ThenRestartedAndResumed()
    {
        string[] files = [Text("a.txt"), Text("b.txt"), Text("c.txt")];
        await PickAndTagAsync("work", files);
        var upload = StartUploadPausedAsync();
        // The first file was already being sent when pause was pressed, so it still completes.
        await AppFixture.Until(() => Stored().Count == 1);
        // The 300 ms leave time for a second file to slip through; the count staying at one shows
        // the queue held.
        await Task.Delay(300);
        Assert.True(UploadProgress.IsPaused);
        Assert.Single(Stored());

        // Stopping while paused ends the pending upload task. The files not yet sent are marked
        // Canceled.
        await Vm.ConfirmAndStopUploadAsync();
        await upload;
        Assert.True(Said("UI_UploadStoppedText"));
        Assert.All(Vm.SelectedFiles, f => Assert.Equal("Canceled", f.UploadStep));
        Assert.Single(Stored());

        // The variable still names a, b and c, so the same three files are picked again and need
        // their tags retyped.
        await Vm.RestartCycleAsync();
        Vm.EntryText = "work";
        await Vm.SendMessageCommand.ExecuteAsync(null);
        upload = StartUploadPausedAsync();
        await AppFixture.Until(() => UploadProgress.IsPaused);
        await Vm.TogglePauseUploadCommand.ExecuteAsync(null);
        await upload;
        Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Stored().Select(c => c.Name).Order());
        // ProgressPercent is a fraction: 1 means all 3 files done.
        Assert.Equal((3, 1d), (UploadProgress.ProgressCurrent, UploadProgress.ProgressPercent));
    }

    [Fact]
    public async Task StagedFilesGrid_RemovesAndCancelsFiles()
    {
        string photo = Png("cat.png"), notes = Text("todo.txt");
        await PickAndTagAsync("pets", photo, notes);

        // The "files ready" link of the chat.
        Vm.PrepareFileGridNavigation();
        Vm.SuppressNextCleanup();
        await Shell.Current.GoToAsync("UploadFileGrid");
        var grid = app.Get<UploadFileGridViewModel>();
        Assert.Equal(2, grid.Items.Count);
        grid.ToggleViewModeCommand.Execute(null);
        Assert.True(grid.IsGridMode);

        var staged = grid.Items.Single(f => f.FileName == "todo.txt");
        grid.CancelUpload(staged);
        Assert.True(staged.Cts.IsCancellationRequested);
        grid.RemoveFile(staged);
        await Shell.Current.GoToAsync("..");

        Assert.IsType<UploadView>(Shell.Current.CurrentPage);
        // After leaving, the grid is back in list mode.
        Assert.True(grid.IsListMode);
        Assert.Equal(new[] { "cat.png" }, Vm.SelectedFiles.Select(f => f.FileName));
        await Vm.StartUploadCommand.ExecuteAsync(null);
        Assert.Equal(new[] { "cat.png" }, Stored().Select(c => c.Name));
    }

    [Fact]
    public async Task Upload_ErrorPaths_NoFile_NoTags_QuotaFull_OnHold()
    {
        // No file picked: the chat says so and offers a restart.
        Environment.SetEnvironmentVariable("OBLEVEX_PICK_FILES", null);
        await Shell.Current.GoToAsync("//Upload");
        await AppFixture.Until(() => Said("UI_UploadNoFilesPickedText") && Said("UI_UploadRestartLinkText"));
        Assert.Empty(Vm.SelectedFiles);

        // Empty tags: nothing to send; words without a tag: not understood, no upload action.
        Environment.SetEnvironmentVariable("OBLEVEX_PICK_FILES", Text("one.txt") + Path.PathSeparator + Text("two.txt"));
        await Vm.RestartCycleAsync();
        Vm.EntryText = "  ";
        // Whitespace only: the send command cannot run.
        Assert.False(Vm.SendMessageCommand.CanExecute(null));
        // Words only, no tag: the chat answers that it did not understand and offers no upload
        // action.
        Vm.EntryText = "the of";
        await Vm.SendMessageCommand.ExecuteAsync(null);
        Assert.True(Said("UI_ChatNotUnderstaningMessageText"));
        Assert.DoesNotContain(Vm.Messages, m => m.Kind == ChatMessageKind.UploadAction);

        // Quota full: the queue pauses; resuming is refused until space is freed.
        var big = new ObleVexServer.Content { OwnerId = _user.Id, Blob = new ObleVexServer.Blob { Length = ObleVexServer.Store.GiB }, Name = "big.bin" };
        lock (app.Store.Gate) app.Store.Contents.Add(big);
        Vm.EntryText = "invoices";
        await Vm.SendMessageCommand.ExecuteAsync(null);
        var upload = Vm.StartUploadCommand.ExecuteAsync(null);
        await AppFixture.Until(() => UploadProgress.IsPaused);
        // While the pool is full, resuming is refused and the queue stays paused.
        await Vm.TogglePauseUploadCommand.ExecuteAsync(null);
        Assert.True(UploadProgress.IsPaused);
        lock (app.Store.Gate) app.Store.Contents.Remove(big);

        // On hold while paused: resuming, the server holds the rest; the chat shows the hold and its retry link.
        _user.OnHold = true;
        await Vm.TogglePauseUploadCommand.ExecuteAsync(null);
        await upload;
        Assert.True(Said("UI_UploadOnHoldText") && Said("UI_UploadHoldRetryText"));
        Assert.False(Vm.IsComposerEnabled);
        var held = Vm.SelectedFiles.First(f => f.HasError);
        Assert.Equal("ERROR_UPLOAD_ON_HOLD", held.ErrorMessage);
        // ErrorMessage holds a resource key. The grid turns it into text through
        // Language.ResourceManager.
        Assert.Equal(Language.ERROR_UPLOAD_ON_HOLD, Language.ResourceManager.GetString(held.ErrorMessage)); // the grid's error detail

        // The retry link checks the hold again: still held, then lifted and a new cycle starts.
        int Prompts() => Vm.Messages.Count(m => m.ResourceKey == "UI_UploadSelectFilesPromptText");
        int prompts = Prompts();
        await Vm.RestartCycleAsync();
        // Still on hold: the retry adds no new prompt. Once the hold is lifted, exactly one more
        // prompt appears.
        Assert.Equal(prompts, Prompts());
        _user.OnHold = false;
        await Vm.RestartCycleAsync();
        Assert.Equal(prompts + 1, Prompts());
    }
}
