using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Maui.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Messages;
using ObleVex.Core.Models;
using LannoTro.Models;
using LannoTro.Services;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels;

public partial class SearchViewModel : ObservableObject, IDefaultActionViewModel, IResettableViewModel
{
    private const string LogCtx = "SearchViewModel";

    // Number of result cards shown in the chat; above this count a link to the
    // full results is offered instead.
    private const int ChatResultThreshold = 3;

    private readonly ITagExtractionService _tagExtractionService;
    private readonly IContentInfoService _contentInfoService;
    private readonly ISpeechToText _speechToText;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IResultContentService _resultContentService;
    private readonly IIdleService _idleService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Token for the active recognizer session; null when no session is held.
    /// </summary>
    private CancellationTokenSource? _sttTokenSource;
    /// <summary>
    /// Cancels a start flow still waiting on permissions. The release handler, Cleanup and logout
    /// cancel it.
    /// </summary>
    private CancellationTokenSource? _startFlowCts;

    // Set by UploadViewModel before a camera capture triggers an upload, so the
    // chat is not reset while the camera UI owns the screen. Consumed (and cleared)
    // by the next Cleanup().
    private bool _suppressNextCleanup;

    /// <summary>
    /// The single listening indicator in the chat, or null when none is shown.
    /// </summary>
    private ChatMessage? _listeningIndicator;
    private Window? _hookedWindow;
    /// <summary>
    /// True only while this class has disabled the idle countdown, so an abort re-enables it once
    /// and only after its own disable.
    /// </summary>
    private bool _idleSuspendedByListening;

    [ObservableProperty]
    public partial bool IsMicrophoneAvailable { get; set; } = true;

    // Dictation is offered on mobile platforms only: the microphone is hidden on
    // Windows and Mac Catalyst.
    public bool IsVoiceAllowed { get; } =
        DeviceInfo.Current.Platform != DevicePlatform.WinUI &&
        DeviceInfo.Current.Platform != DevicePlatform.MacCatalyst;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
    public partial string EntryText { get; set; } = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
    public partial bool IsListening { get; set; }

    public ObservableCollection<ChatMessage> Messages { get; } = [];

    public ICommand DefaultActionCommand => SendMessageCommand;

    public SearchViewModel(
        ITagExtractionService tagExtractionService,
        IContentInfoService contentInfoService,
        ISpeechToText speechToText,
        ISessionService sessionService,
        IAlertService alertService,
        IResultContentService resultContentService,
        IIdleService idleService,
        IServiceErrorHandler errorHandler)
    {
        _tagExtractionService = tagExtractionService;
        _contentInfoService = contentInfoService;
        _speechToText = speechToText;
        _sessionService = sessionService;
        _alertService = alertService;
        _resultContentService = resultContentService;
        _idleService = idleService;
        _errorHandler = errorHandler;

        // A new instance starts with the welcome message in an empty chat.
        EnsureWelcomeMessage();

        // The handler reaches the instance through the recipient argument instead of capturing it,
        // as the weak-reference messenger expects.
        WeakReferenceMessenger.Default.Register<UserLoggedOutMessage>(this, (recipient, message) =>
            ((SearchViewModel)recipient).OnUserLoggedOut());

        LocalizationResourceManager.Instance.PropertyChanged += (s, e) => RefreshMessagesLocalization();

        Tracer.Log(LogLevel.Info, LogCategory.System, LogCtx, $"Initialized, voice allowed: {IsVoiceAllowed}");
    }

    /// <summary>
    /// May run more than once for one session. Every step checks its own state, so a repeated call
    /// changes nothing.
    /// </summary>
    private void AbortListeningSession()
    {
        HideListeningIndicator();
        IsListening = false;

        if (_sttTokenSource is not null)
        {
            // Cancel rather than StopListenAsync(), which may throw when listening
            // ended without a result.
            _sttTokenSource.Cancel();
            _sttTokenSource.Dispose();
            _sttTokenSource = null;
        }

        // Removing a handler that is not attached has no effect, so this also holds after the
        // completion handler has detached itself.
        _speechToText.RecognitionResultCompleted -= OnRecognitionResultCompleted;

        if (_idleSuspendedByListening)
        {
            _idleSuspendedByListening = false;
            _idleService.SetEnabled(true);
        }
    }

    /// <summary>
    /// At most one indicator is shown at a time.
    /// </summary>
    private void ShowListeningIndicator()
    {
        if (_listeningIndicator is not null)
        {
            return;
        }

        _listeningIndicator = new ChatMessage { Kind = ChatMessageKind.ListeningIndicator };
        Messages.Add(_listeningIndicator);
    }

    private void HideListeningIndicator()
    {
        var message = _listeningIndicator;
        if (message is null)
        {
            return;
        }

        // Cleared before the removal so a second call finds nothing left to remove.
        _listeningIndicator = null;

        // The collection is bound to the UI, so callers off the main thread post the removal
        // there.
        if (MainThread.IsMainThread)
        {
            Messages.Remove(message);
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => Messages.Remove(message));
        }
    }

    private void OnUserLoggedOut()
    {
        // Stop an in-flight listening session and drop any flow suppression so a
        // discarded search page cannot keep its STT/idle state live (and the next
        // login starts from a clean chat).
        _startFlowCts?.Cancel();
        _startFlowCts?.Dispose();
        _startFlowCts = null;
        AbortListeningSession();
        // A suppression requested before logout must not skip the first Cleanup of the next
        // session.
        _suppressNextCleanup = false;

        // The page stays cached across logout: drop the transcript and draft text so
        // the next login starts from a clean chat.
        Messages.Clear();
        EntryText = string.Empty;
    }

    /// <summary>
    /// Refreshes the localized text of the messages on the main thread after a
    /// language change.
    /// </summary>
    private void RefreshMessagesLocalization()
    {
        // The loop runs on the main thread, where the collection is also changed, so it does not
        // enumerate during an Add or Remove.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (var message in Messages)
            {
                message.RefreshLocalizedText();
            }
        });
    }

    /// <summary>
    /// Re-evaluated whenever EntryText or IsListening changes, through NotifyCanExecuteChangedFor.
    /// </summary>
    private bool CanSendMessage() => !IsListening && !string.IsNullOrWhiteSpace(EntryText);

    [RelayCommand(CanExecute = nameof(CanSendMessage))]
    private async Task SendMessageAsync()
    {
        var text = EntryText.Trim();
        // Cleared before the await: the entry empties at once and the command becomes unavailable,
        // so the same text cannot be sent twice.
        EntryText = string.Empty;

        await ProcessUserQueryAsync(text);
    }

    private static void VibrateListeningStarted()
    {
        try
        {
            Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(150));
        }
        catch (FeatureNotSupportedException)
        {
            // No vibration motor; the listening state is already conveyed by the UI.
        }
    }

    private void OnMicrophonePermissionDenied()
    {
        // Blocks StartListening until RefreshMicrophoneAvailabilityAsync sees the permission
        // granted.
        IsMicrophoneAvailable = false;

        // Any platform other than iOS gets the Android wording.
        var key = DeviceInfo.Current.Platform == DevicePlatform.iOS
            ? "UI_MicrophonePermissionDeniedIosText"
            : "UI_MicrophonePermissionDeniedAndroidText";

        Messages.Add(new ChatMessage
        {
            Kind = ChatMessageKind.AssistantText,
            ResourceKey = key,
            Text = LocalizationResourceManager.Instance[key]
        });
    }

    public async Task RefreshMicrophoneAvailabilityAsync()
    {
        // Once the microphone is available it stays available for the session;
        // only a previously denied permission is re-checked.
        if (IsMicrophoneAvailable)
        {
            return;
        }

        try
        {
            if (await Permissions.CheckStatusAsync<Permissions.Microphone>() == PermissionStatus.Granted)
            {
                IsMicrophoneAvailable = true;
            }
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Warning, LogCategory.UI, LogCtx,
                "Microphone permission re-check failed: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task StartListeningAsync()
    {
        // Ignore a repeated press while already listening or without a microphone.
        if (IsListening || !IsMicrophoneAvailable)
        {
            return;
        }

        // Cancelable from the release handler, so a release while the permission
        // flow is still open aborts it (no STT, no idle suspension).
        _startFlowCts?.Cancel();
        _startFlowCts?.Dispose();
        _startFlowCts = new CancellationTokenSource();
        var startToken = _startFlowCts.Token;

        var microphoneStatus = await Permissions.RequestAsync<Permissions.Microphone>();

        // The speech recognizer may need its own runtime permission.
        var speechPermissionGranted = await _speechToText.RequestPermissions(CancellationToken.None);

        // Both permissions are required; either denial marks the microphone unavailable.
        if (microphoneStatus != PermissionStatus.Granted || !speechPermissionGranted)
        {
            Tracer.Log(LogLevel.Warning, LogCategory.Permissions, LogCtx, "Microphone permission denied by the user");
            OnMicrophonePermissionDenied();
            return;
        }

        if (startToken.IsCancellationRequested)
        {
            Tracer.Log(LogLevel.Info, LogCategory.Lifecycle, LogCtx,
                "Avvio abortito: rilascio del pulsante microfono arrivato durante l'attesa dei permessi.");
            return;
        }

        var systemCulture = CultureInfo.CurrentCulture;
        // The recognizer gets only the language: en-GB becomes en.
        var sttCulture = new CultureInfo(systemCulture.TwoLetterISOLanguageName);

        // A session left from an earlier start is cancelled and disposed, with a 200 ms pause,
        // before a new one is created.
        if (_sttTokenSource is not null)
        {
            _sttTokenSource.Cancel();
            _sttTokenSource.Dispose();
            _sttTokenSource = null;
            await Task.Delay(200);
        }

        // Non-forced, non-continuous STT: the OS detects the end of the utterance
        // itself and ends the session.
        _sttTokenSource = new CancellationTokenSource();
        // Subscribed before StartListenAsync, so a result raised during startup still reaches the
        // handler.
        _speechToText.RecognitionResultCompleted += OnRecognitionResultCompleted;

        // The idle countdown is suspended while listening.
        _idleService.SetEnabled(false);
        // Set together with the disable, so any later abort restores the idle countdown.
        _idleSuspendedByListening = true;

        try
        {
            // Set before the await: a second press returns at the guard, and sending stays
            // disabled while the recognizer starts.
            IsListening = true;
            await _speechToText.StartListenAsync(
                new SpeechToTextOptions { Culture = sttCulture, ShouldReportPartialResults = false },
                _sttTokenSource.Token);

            // The event may have fired (user released the button during startup) and
            // already cleaned the session up: only confirm live listening afterwards.
            if (IsListening && !startToken.IsCancellationRequested)
            {
                ShowListeningIndicator();
                VibrateListeningStarted();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelling the session token while the start is pending ends up here and undoes the
            // subscription and the idle suspension.
            AbortListeningSession();
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx,
                $"Error starting STT listening ({ex.GetType().Name}): {ex.Message}");
            AbortListeningSession();
        }
    }

    [RelayCommand]
    private async Task StopListeningAsync()
    {
        // Stop the permission flow too (cancels if pending), otherwise the start flow
        // can outlive this release and start the dictation after the button is freed.
        _startFlowCts?.Cancel();

        // No session exists when the release came during the permission flow or after a failed
        // start.
        if (_sttTokenSource is null)
        {
            return;
        }

        await Task.Delay(1500);

        try
        {
            await _speechToText.StopListenAsync(_sttTokenSource.Token);
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx,
                "Error stopping STT listening: " + ex.Message);
        }

        // Runs even when the stop throws, so the indicator, the subscription and the idle state
        // are released in every case.
        AbortListeningSession();

        await Task.Delay(200);
    }

    [RelayCommand]
    private Task DownloadAsync(SearchResultItem? item)
    {
        if (item is not null)
        {
            return _resultContentService.DownloadAsync(item);
        }

        return Task.CompletedTask;
    }

    public Task<MediaPreviewContent?> LoadPreviewAsync(SearchResultItem item) =>
        _resultContentService.LoadPreviewAsync(item);

    public MediaPreviewContent? BuildMetadataPreview(SearchResultItem item) =>
        _resultContentService.BuildMetadataPreview(item);

    public Task<TagsEditorContent?> LoadTagsPreviewAsync(SearchResultItem item) =>
        _resultContentService.LoadTagsPreviewAsync(item);

    public async Task<bool> DeleteResultAsync(SearchResultItem item)
    {
        var deleted = await _resultContentService.DeleteContentAsync(item);

        if (deleted)
        {
            // Drop the card so the chat no longer offers an action on a deleted item.
            var card = Messages.FirstOrDefault(m => m.Kind == ChatMessageKind.ResultCard && ReferenceEquals(m.Result, item));
            if (card is not null)
            {
                Messages.Remove(card);
            }
        }

        return deleted;
    }

    private void OnRecognitionResultCompleted(object? sender, SpeechToTextRecognitionResultCompletedEventArgs e)
    {
        IsListening = false;
        HideListeningIndicator();
        // Detached here so one session yields at most one query.
        _speechToText.RecognitionResultCompleted -= OnRecognitionResultCompleted;

        if ((e.RecognitionResult?.IsSuccessful ?? false) && !string.IsNullOrWhiteSpace(e.RecognitionResult.Text))
        {
            // Not awaited because the event handler is synchronous.
            _ = ProcessUserQueryAsync(e.RecognitionResult.Text.Trim());
        }
        else
        {
            if (e.RecognitionResult?.Exception is not null)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.UI, LogCtx,
                    "Speech recognition failed: " + e.RecognitionResult.Exception.Message);
            }

            // A failed or empty recognition gets the not-understood reply instead of a query.
            AddNotUnderstoodMessage();
        }
    }

    private void AddNotUnderstoodMessage()
    {
        Messages.Add(new ChatMessage
        {
            Kind = ChatMessageKind.AssistantText,
            ResourceKey = "UI_ChatNotUnderstaningMessageText",
            Text = LocalizationResourceManager.Instance["UI_ChatNotUnderstaningMessageText"]
        });
    }

    private async Task ProcessUserQueryAsync(string queryText)
    {
        if (string.IsNullOrWhiteSpace(queryText))
        {
            return;
        }

        Messages.Add(new ChatMessage
        {
            Kind = ChatMessageKind.UserText,
            Text = queryText
        });

        var searchingMessage = new ChatMessage
        {
            Kind = ChatMessageKind.AssistantText,
            ResourceKey = "UI_ChatSearchingContentsText",
            Text = LocalizationResourceManager.Instance["UI_ChatSearchingContentsText"],
            IsSearching = true
        };

        Messages.Add(searchingMessage);

        List<string> filtersApplied = [];

        string tags;
        SearchFilters? filters;
        try
        {
            var searchQuery = await _tagExtractionService.ExtractSearchQueryAsync(new SearchQueryExtractionRequest
            {
                Keyauth = _sessionService.UniqueId,
                Text = queryText,
                Today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            });

            // A technical error handled here removes the searching message and adds no reply.
            if (await _errorHandler.HandleTechnicalErrorAsync(searchQuery))
            {
                Messages.Remove(searchingMessage);
                return;
            }

            if (searchQuery.RetCode != ReturnCode.OPERATION_OK || searchQuery.Data is null)
            {
                ShowQueryNotUnderstood(searchingMessage);
                return;
            }

            // No tags give an empty string; together with no filters, that means nothing usable
            // was extracted.
            tags = string.Join(' ', searchQuery.Data.Tags);

            (filters, filtersApplied) = BuildSearchFilters(searchQuery.Data);

            if (tags.Length == 0 && filters is null)
            {
                ShowQueryNotUnderstood(searchingMessage);
                return;
            }
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx,
                "Search query extraction failed: " + ex.Message);

            // An extraction failure is reported as a query not understood, distinctly
            // from an empty result set.
            ShowQueryNotUnderstood(searchingMessage);
            return;
        }

        // The derived filters go first, so the transparency notice precedes whatever
        // the search produces — and is still shown when nothing matches.
        if (filtersApplied.Count > 0)
        {
            var filterPillsMessage = new ChatMessage { Kind = ChatMessageKind.SearchFilterPills };
            foreach (var filterText in filtersApplied)
            {
                filterPillsMessage.Tags.Add(filterText);
            }

            int searchingIndex = Messages.IndexOf(searchingMessage);
            if (searchingIndex < 0)
                return; // The chat was cleared meanwhile (page left, logout): the search ends with it.

            Messages.Insert(searchingIndex, filterPillsMessage);
        }

        List<ContentInfo>? contentItems;
        try
        {
            var contentsResult = await _contentInfoService.GetContentAsync(new ContentRequest
            {
                Keyauth = _sessionService.UniqueId,
                Tags = tags,
                Top = 4,
                Skip = 0,
                NameContains = filters?.NameContains,
                UploadFromUtc = filters?.UploadFromUtc,
                UploadToUtc = filters?.UploadToUtc,
                Extensions = filters?.Extensions
            });

            // The searching message stays in the chat with its spinner stopped.
            if (await _errorHandler.HandleTechnicalErrorAsync(contentsResult))
            {
                searchingMessage.IsSearching = false;
                return;
            }

            // A non-OK code falls through to the not-found reply. An exception shows the
            // server-error snackbar instead.
            contentItems = contentsResult.RetCode == ReturnCode.OPERATION_OK ? contentsResult.Data : null;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx,
                "Error loading content data: " + ex.Message);

            searchingMessage.IsSearching = false;

            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
            return;
        }

        if (contentItems is null || contentItems.Count == 0)
        {
            searchingMessage.IsSearching = false;
            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = "UI_ChatContentNotFoundText",
                Text = LocalizationResourceManager.Instance["UI_ChatContentNotFoundText"]
            });
            return;
        }

        var results = contentItems.Select(_resultContentService.MapToSearchResultItem).ToList();

        searchingMessage.IsSearching = false;

        if (results.Count <= ChatResultThreshold)
        {
            foreach (var item in results)
            {
                Messages.Add(new ChatMessage { Kind = ChatMessageKind.ResultCard, Result = item });
            }
        }
        else
        {
            foreach (var item in results.Take(ChatResultThreshold))
            {
                Messages.Add(new ChatMessage { Kind = ChatMessageKind.ResultCard, Result = item });
            }

            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.ResultsSummaryLink,
                ResourceKey = "UI_ChatFindMoreResultsText",
                Text = LocalizationResourceManager.Instance["UI_ChatFindMoreResultsText"],
                SearchTags = tags,
                Filters = filters
            });
        }
    }

    private void ShowQueryNotUnderstood(ChatMessage searchingMessage)
    {
        searchingMessage.IsSearching = false;
        // The searching message is removed here, whereas on the not-found path it stays.
        Messages.Remove(searchingMessage);

        Messages.Add(new ChatMessage
        {
            Kind = ChatMessageKind.AssistantText,
            ResourceKey = "UI_ChatNotUnderstaningMessageText",
            Text = LocalizationResourceManager.Instance["UI_ChatNotUnderstaningMessageText"]
        });
    }

    /// <summary>
    /// Called by UploadViewModel right before it opens the camera to launch an
    /// upload: the resulting Cleanup() must not reset the chat.
    /// </summary>
    public void SuppressNextCleanup()
    {
        _suppressNextCleanup = true;
    }

    public void Cleanup()
    {
        // One-shot: only the Cleanup right after SuppressNextCleanup is skipped.
        if (_suppressNextCleanup)
        {
            _suppressNextCleanup = false;
            return;
        }

        _startFlowCts?.Cancel();
        _startFlowCts?.Dispose();
        _startFlowCts = null;

        AbortListeningSession();

        Messages.Clear();
        EntryText = string.Empty;
    }

    /// <summary>
    /// Executed each time the page returns on screen: re-checks the microphone
    /// permission (it may have been granted from the system settings meanwhile) and
    /// keeps the window-activation hook attached.
    /// </summary>
    public void OnPageAppearing()
    {
        // _hookedWindow is set only once a window exists, so a later appearance retries the hook.
        if (_hookedWindow is null)
        {
            // The activation handler is attached once to the first window.
            if (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault() is { } window)
            {
                // The returned task is discarded; the refresh catches its own exceptions.
                window.Activated += (s, e) => RefreshMicrophoneAvailabilityAsync();
                _hookedWindow = window;
            }
        }

        RefreshMicrophoneAvailabilityAsync();
    }

    public void EnsureWelcomeMessage()
    {
        // Adds the welcome only to an empty chat, so it never duplicates into an existing
        // conversation.
        if (Messages.Count > 0)
        {
            return;
        }

        Messages.Add(new ChatMessage
        {
            Kind = ChatMessageKind.AssistantText,
            ResourceKey = "UI_ChatWelcomeMessageText",
            Text = LocalizationResourceManager.Instance["UI_ChatWelcomeMessageText"]
        });
    }

    /// <summary>
    /// Stages the given search context in the session so the following navigation to
    /// the results grid reads it from there.
    /// </summary>
    public void PrepareResultsGridNavigation(string searchTags, SearchFilters? filters = null)
    {
        _sessionService.LatestSearchTags = searchTags;
        _sessionService.LatestSearchFilters = filters;
    }

    /// <summary>
    /// Turns the backend filter interpretation into the content request filters and the
    /// pills transparently reporting each derived constraint to the user.
    /// </summary>
    private static (SearchFilters? Filters, List<string> Pills) BuildSearchFilters(SearchQueryData data)
    {
        List<string> pills = [];

        // A whitespace-only name means no name filter; any other name is trimmed.
        var nameContains = string.IsNullOrWhiteSpace(data.NameContains) ? null : data.NameContains.Trim();
        if (nameContains is not null)
        {
            pills.Add(string.Format(LocalizationResourceManager.Instance["UI_SearchFilterNameText"], nameContains));
        }

        DateTime? from = null, to = null;
        // Both dates must parse. If either is missing or malformed, no date constraint is sent at
        // all rather than an open-ended one.
        if (DateTime.TryParseExact(data.DateFrom, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fromLocal)
            && DateTime.TryParseExact(data.DateTo, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var toLocal))
        {
            // Start of the first day in local time, converted to UTC.
            from = new DateTime(fromLocal.Year, fromLocal.Month, fromLocal.Day, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();

            // The upper bound is local midnight after the last day and is exclusive, so the whole
            // last day is covered. Example: a one-day range in a UTC+2 zone becomes 22:00 UTC of
            // the previous day to 22:00 UTC of that day.
            var toExclusive = toLocal.AddDays(1);
            to = new DateTime(toExclusive.Year, toExclusive.Month, toExclusive.Day, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();

            // Short date in the current culture, shown as a single date when both ends fall on the
            // same day.
            string range = fromLocal.Date == toLocal.Date
                ? fromLocal.ToString("d")
                : $"{fromLocal:d} – {toLocal:d}";
            pills.Add(string.Format(LocalizationResourceManager.Instance["UI_SearchFilterDatesText"], range));
        }

        // The request gets space-separated extensions and the pill gets them comma-separated and
        // uppercase: [pdf, docx] gives "pdf docx" and "PDF, DOCX".
        var extensions = data.Extensions is { Count: > 0 } ? string.Join(' ', data.Extensions) : null;
        if (extensions is not null)
        {
            pills.Add(string.Format(
                LocalizationResourceManager.Instance["UI_SearchFilterExtensionsText"],
                string.Join(", ", data.Extensions.Select(e => e.ToUpperInvariant()))));
        }

        // Null only when no constraint was derived; to is set exactly when from is.
        var filters = nameContains is not null || from is not null || extensions is not null
            ? new SearchFilters(nameContains, from, to, extensions)
            : null;

        return (filters, pills);
    }
}
