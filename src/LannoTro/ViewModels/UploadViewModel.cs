/*
 * Runs a chat-style upload flow in cycles: each cycle checks whether the account's uploads are on
 * hold, asks the user to pick files, analyses them in parallel (SHA-512 hash, a server duplicate
 * lookup, metadata and image previews), gathers tags from typed or spoken text, then uploads the
 * valid files with bounded parallelism. Every prompt, progress bar, link and user entry is a
 * ChatMessage appended to Messages, while SelectedFiles holds the per-file items whose UploadStep
 * strings record where each file stands. Per-cycle state (the tag pills, the action button and
 * whether it was used) and per-run state (the pause gate, the stop flag, the progress message and
 * the file snapshot) live in fields shared by the commands and the background workers. A cycle
 * begins with StartNewCycleAsync, reached through EnsureFlowStarted or RestartCycleAsync.
 * StartUploadAsync acts only once an action message exists. Logout, Cleanup and OnAppSleep tear
 * down listening and any start still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Classification;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Messages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Models;
using LannoTro.Services;
using LogLevel = ObleVex.Core.Enumerations.LogLevel;

namespace LannoTro.ViewModels
{
    public partial class UploadViewModel : ObservableObject, IResettableViewModel
    {
        /// <summary>
        /// Context string passed to every Tracer.Log call in this class.
        /// </summary>
        private const string LogCtx = "UploadViewModel";
        /// <summary>
        /// Size ceiling for a single file: PickAndAnalyzeFilesAsync marks any larger file as Error
        /// with LOCAL_FILE_TOO_LARGE, and AnalyzeFileAsync then skips it, so it is never hashed or
        /// checked against the server.
        /// </summary>
        private const long MaxServerLimitBytes = 4294967295L;

        private readonly ISessionService _sessionService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IContentTransferService _contentTransferService;
        private readonly IContentInfoService _contentInfoService;
        private readonly IMetadataService _metadataService;
        private readonly IThumbnailService _thumbnailService;
        private readonly ITagExtractionService _tagExtractionService;
        private readonly ISpeechToText _speechToText;
        private readonly IAlertService _alertService;
        /// <summary>
        /// Read only for SimultaneousFilesTransfer, which decides whether StartUploadAsync uploads
        /// several files at once or one at a time.
        /// </summary>
        private readonly UploadSettings _uploadSettings;
        /// <summary>
        /// BeginTransfer and EndTransfer are paired in finally blocks around each analysis and each
        /// upload, so the activity count stays balanced even when a step throws or is canceled.
        /// </summary>
        private readonly ITransferActivityService _transferActivityService;
        private readonly IConnectivityProvider _connectivityProvider;
        private readonly IIdleService _idleService;
        private readonly IServiceErrorHandler _errorHandler;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IStorageStatisticsService _storageStatisticsService;

        /// <summary>
        /// Set by UploadFileAsync when the server answers ERROR_UPLOAD_ON_HOLD. StartUploadAsync
        /// clears it before a run and reads it afterwards to show the hold snackbar and notice
        /// instead of the completion message.
        /// </summary>
        private bool _uploadOnHoldDetected;
        /// <summary>
        /// True while the hold notice is the latest state. It makes EnsureFlowStarted, OnAppResume
        /// and RestartCycleAsync recheck the hold instead of starting a cycle directly.
        /// StartNewCycleAsync clears it first.
        /// </summary>
        private bool _blockedByHold;
        /// <summary>
        /// Reentrancy guard shared by RetryAfterHoldAsync and ResumeIfHoldLiftedAsync, so a window
        /// activation and a tap on the retry link cannot both start a cycle.
        /// </summary>
        private bool _holdRecheckRunning;
        /// <summary>
        /// Set by EnsureFlowStarted and cleared by Cleanup. OnAppResume does nothing while it is
        /// false.
        /// </summary>
        private bool _isPageVisible;
        /// <summary>
        /// Window whose Activated event is hooked. It is kept so that HookWindowActivated attaches
        /// the handler only once.
        /// </summary>
        private Window _hookedWindow;
        /// <summary>
        /// Retry link currently shown after a hold notice. There is at most one, because
        /// AddHoldNotice removes the old link before adding a new one.
        /// </summary>
        private ChatMessage _holdRetryMessage;
        /// <summary>
        /// Token source of the running speech-recognition session, or null when none is running.
        /// </summary>
        private CancellationTokenSource _sttTokenSource;
        private ChatMessage _listeningIndicator;
        /// <summary>
        /// Records that StartListeningAsync turned the idle service off, so AbortListeningSession
        /// turns it back on exactly once.
        /// </summary>
        private bool _idleSuspendedByListening;
        /// <summary>
        /// Canceled when the microphone button is released or the page or app goes away, so a
        /// StartListeningAsync still waiting on permission prompts knows not to start listening.
        /// </summary>
        private CancellationTokenSource _startFlowCts;
        /// <summary>
        /// One-shot flag: when set, the next Cleanup only clears page visibility and skips the
        /// teardown.
        /// </summary>
        private bool _suppressNextCleanup;
        /// <summary>
        /// Tag pills message that collects the tags for the current cycle. StartNewCycleAsync
        /// resets it to null.
        /// </summary>
        private ChatMessage _currentTagsMessage;
        private ChatMessage _currentActionMessage;
        /// <summary>
        /// Becomes true when StartUploadAsync takes the action, so the button cannot start a second
        /// run and later tag edits no longer re-enable it.
        /// </summary>
        private bool _actionConsumed;
        /// <summary>
        /// Items and progress message of the analysis in flight. CancelAnalysis uses them, and they
        /// are null outside an analysis.
        /// </summary>
        private List<UploadFileItem> _currentAnalysisItems;
        private ChatMessage _currentAnalysisProgressMessage;
        /// <summary>
        /// Set by CancelAnalysis and read by the analysis tasks and by PickAndAnalyzeFilesAsync
        /// once all of them have finished.
        /// </summary>
        private bool _analysisCancelRequested;
        /// <summary>
        /// Pause gate for upload workers: null means not paused. It is volatile because workers
        /// read it on other threads, and it is completed to release them.
        /// </summary>
        private volatile TaskCompletionSource<bool> _pauseGate;
        /// <summary>
        /// Stop flag for the current run. Workers check it before each upload attempt and
        /// UploadFileAsync checks it when creating a file's token.
        /// </summary>
        private volatile bool _uploadStopRequested;
        /// <summary>
        /// Keeps the out-of-space snackbar from repeating while the run stays paused for lack of
        /// space.
        /// </summary>
        private bool _outOfSpaceNotified;
        /// <summary>
        /// Progress message and file snapshot of the active upload run. Both are non-null only
        /// during StartUploadAsync, which is how the pause, stop and space checks know a run is
        /// active.
        /// </summary>
        private ChatMessage _currentUploadProgressMessage;
        private List<UploadFileItem> _currentUploadItems;

        [ObservableProperty]
        private bool isMicrophoneAvailable = true;

        /// <summary>
        /// Each change to this field and the two below re-evaluates SendMessageCommand through
        /// CanSendMessage.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
        private string entryText = string.Empty;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
        private bool isListening;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SendMessageCommand))]
        private bool isComposerEnabled;

        /// <summary>
        /// Also serves as the CanExecute of CancelAnalysisCommand, so cancel is only available
        /// while an analysis runs.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CancelAnalysisCommand))]
        private bool isAnalyzing;

        /// <summary>
        /// At most half the processor count of files are analysed at once, but never fewer than
        /// two. With 8 cores 4 run together; with 2 cores Math.Max(2, 1) gives 2.
        /// </summary>
        private readonly SemaphoreSlim _analysisSemaphore = new SemaphoreSlim(Math.Max(2, Environment.ProcessorCount / 2));
        /// <summary>
        /// Guards creation of the pause gate, which both TogglePauseUpload on the UI thread and
        /// PauseForOutOfSpace on worker threads can attempt.
        /// </summary>
        private readonly object _pauseLock = new object();

        /// <summary>
        /// Voice input is offered on every platform except WinUI and MacCatalyst. The value is
        /// fixed when the view model is built.
        /// </summary>
        public bool IsVoiceAllowed { get; } =
            DeviceInfo.Current.Platform != DevicePlatform.WinUI && DeviceInfo.Current.Platform != DevicePlatform.MacCatalyst;

        /// <summary>
        /// Chat transcript shown by the page. Removals from other threads are marshalled to the
        /// main thread by the helpers that remove messages.
        /// </summary>
        public ObservableCollection<ChatMessage> Messages { get; } = new ObservableCollection<ChatMessage>();

        /// <summary>
        /// Files of the current cycle. A successful upload removes its item, so after a run only
        /// the files that did not succeed are left.
        /// </summary>
        public ObservableCollection<UploadFileItem> SelectedFiles { get; } = new ObservableCollection<UploadFileItem>();

        /// <summary>
        /// Lets the page bind its default action (for example the keyboard send key) to the same
        /// command as the send button.
        /// </summary>
        public ICommand DefaultActionCommand => SendMessageCommand;

        /// <summary>
        /// Stores the injected services, subscribes to logout messages and to localization changes,
        /// and logs any exception thrown during setup before rethrowing it.
        /// </summary>
        public UploadViewModel(
            ISessionService sessionService,
            IHttpClientFactory httpClientFactory,
            IContentTransferService contentTransferService,
            IContentInfoService contentInfoService,
            IMetadataService metadataService,
            IThumbnailService thumbnailService,
            ITagExtractionService tagExtractionService,
            ISpeechToText speechToText,
            IAlertService alertService,
            UploadSettings uploadSettings,
            ITransferActivityService transferActivityService,
            IConnectivityProvider connectivityProvider,
            IIdleService idleService,
            IServiceErrorHandler errorHandler,
            ISubscriptionService subscriptionService,
            IStorageStatisticsService storageStatisticsService)
        {
            try
            {
                _sessionService = sessionService;
                _httpClientFactory = httpClientFactory;
                _contentTransferService = contentTransferService;
                _contentInfoService = contentInfoService;
                _metadataService = metadataService;
                _thumbnailService = thumbnailService;
                _tagExtractionService = tagExtractionService;
                _speechToText = speechToText;
                _alertService = alertService;
                _uploadSettings = uploadSettings;
                _transferActivityService = transferActivityService;
                _connectivityProvider = connectivityProvider;
                _idleService = idleService;
                _errorHandler = errorHandler;
                _subscriptionService = subscriptionService;
                _storageStatisticsService = storageStatisticsService;

                // The handler gets the view model back as recipient instead of capturing this, so
                // the registration adds no extra reference to the view model through the lambda.
                WeakReferenceMessenger.Default.Register<UserLoggedOutMessage>(this, (recipient, message) =>
                    ((UploadViewModel)recipient).OnUserLoggedOut());

                // Any property change on the localization manager re-reads the text of every
                // message in the transcript.
                LocalizationResourceManager.Instance.PropertyChanged += (s, e) => RefreshMessagesLocalization();

                Tracer.Log(LogLevel.Info, LogCategory.Initialization, LogCtx, $"Initialized, voice allowed: {IsVoiceAllowed}");
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Initialization error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Tears down every piece of listening state: indicator, flag, token source, result handler
        /// and idle suspension. Each step checks or resets its own state, so calling it again does
        /// nothing more.
        /// </summary>
        private void AbortListeningSession()
        {
            HideListeningIndicator();
            IsListening = false;

            if (_sttTokenSource != null)
            {
                _sttTokenSource.Cancel();
                _sttTokenSource.Dispose();
                _sttTokenSource = null;
            }

            // Removing a handler that is not attached has no effect, so this is fine after the
            // result event already unsubscribed it.
            _speechToText.RecognitionResultCompleted -= OnRecognitionResultCompleted;

            if (_idleSuspendedByListening)
            {
                _idleSuspendedByListening = false;
                _idleService.SetEnabled(true);
            }
        }

        /// <summary>
        /// Adds the indicator only if none is shown, so repeated starts never stack indicators.
        /// </summary>
        private void ShowListeningIndicator()
        {
            if (_listeningIndicator != null)
                return;

            _listeningIndicator = new ChatMessage { Kind = ChatMessageKind.ListeningIndicator };
            Messages.Add(_listeningIndicator);
        }

        /// <summary>
        /// Clears the field before removing the message, so a second call returns at once. The
        /// removal runs inline on the main thread and is posted there otherwise, for example when
        /// called from the recognition callback.
        /// </summary>
        private void HideListeningIndicator()
        {
            var message = _listeningIndicator;
            if (message == null)
                return;

            _listeningIndicator = null;

            if (MainThread.IsMainThread)
            {
                Messages.Remove(message);
                return;
            }

            MainThread.BeginInvokeOnMainThread(() => Messages.Remove(message));
        }

        /// <summary>
        /// Cancels any pending start, ends listening, releases the pause gate so waiting upload
        /// workers wake, cancels each file's upload, and resets the transcript and cycle state.
        /// With Messages empty, the next EnsureFlowStarted starts a fresh first cycle.
        /// </summary>
        private void OnUserLoggedOut()
        {
            _startFlowCts?.Cancel();
            _startFlowCts?.Dispose();
            _startFlowCts = null;

            AbortListeningSession();
            ReleasePauseGate();

            foreach (var file in SelectedFiles)
                file.CancelUpload();

            SelectedFiles.Clear();
            Messages.Clear();
            _currentTagsMessage = null;
            _currentActionMessage = null;
            _actionConsumed = false;
            _currentAnalysisItems = null;
            _analysisCancelRequested = false;
            IsAnalyzing = false;
            IsComposerEnabled = false;
            EntryText = string.Empty;
        }

        /// <summary>
        /// Posts to the main thread because the localization change can arrive on any thread, while
        /// Messages is bound to the UI.
        /// </summary>
        private void RefreshMessagesLocalization()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var message in Messages)
                    message.RefreshLocalizedText();
            });
        }

        /// <summary>
        /// Called when the page appears. If a hold is blocking, it only rechecks the hold. If the
        /// transcript already has messages, the existing conversation is kept. Only an empty
        /// transcript starts a new cycle.
        /// </summary>
        public void EnsureFlowStarted()
        {
            _isPageVisible = true;
            HookWindowActivated();
            _ = RefreshMicrophoneAvailabilityAsync();

            if (_blockedByHold)
            {
                _ = ResumeIfHoldLiftedAsync();
                return;
            }

            if (Messages.Count > 0)
                return;

            _ = StartNewCycleAsync();
        }

        /// <summary>
        /// Attaches to the first application window once. If no window exists yet, nothing is
        /// stored and the next EnsureFlowStarted tries again.
        /// </summary>
        private void HookWindowActivated()
        {
            if (_hookedWindow != null)
                return;

            var window = Application.Current?.Windows.FirstOrDefault();
            if (window == null)
                return;

            window.Activated += OnWindowActivated;
            _hookedWindow = window;
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
            OnAppResume();
        }

        /// <summary>
        /// Refreshes the microphone only while the page is visible. The hold recheck is dispatched
        /// to the main thread because, if the hold is lifted, it starts a cycle that adds messages
        /// and opens the file picker.
        /// </summary>
        public void OnAppResume()
        {
            if (_isPageVisible)
                _ = RefreshMicrophoneAvailabilityAsync();

            if (!_isPageVisible || !_blockedByHold)
                return;

            _ = MainThread.InvokeOnMainThreadAsync(ResumeIfHoldLiftedAsync);
        }

        /// <summary>
        /// Retry requested by the user from the hold link. Unlike ResumeIfHoldLiftedAsync, it shows
        /// a warning snackbar when the hold is still in place and leaves the current notice as it
        /// is.
        /// </summary>
        private async Task RetryAfterHoldAsync()
        {
            if (_holdRecheckRunning)
                return;

            _holdRecheckRunning = true;
            try
            {
                if (await IsUploadOnHoldAsync())
                {
                    await _alertService.ShowWarningSnackbar(LocalizationResourceManager.Instance["UI_UploadOnHoldText"], null, null, 8);
                    return;
                }

                await StartNewCycleAsync();
            }
            finally
            {
                _holdRecheckRunning = false;
            }
        }

        /// <summary>
        /// Silent recheck used on page appearance and app resume. It does nothing while the hold
        /// remains and starts a new cycle once it is lifted.
        /// </summary>
        private async Task ResumeIfHoldLiftedAsync()
        {
            if (_holdRecheckRunning)
                return;

            _holdRecheckRunning = true;
            try
            {
                if (await IsUploadOnHoldAsync())
                    return;

                await StartNewCycleAsync();
            }
            finally
            {
                _holdRecheckRunning = false;
            }
        }

        /// <summary>
        /// Blocks the flow: it marks the hold, disables the composer, and appends the hold text
        /// followed by a single retry link. The link uses the ResultsSummaryLink kind, like the
        /// restart link.
        /// </summary>
        private void AddHoldNotice()
        {
            _blockedByHold = true;
            IsComposerEnabled = false;

            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = "UI_UploadOnHoldText",
                Text = LocalizationResourceManager.Instance["UI_UploadOnHoldText"]
            });

            RemoveHoldRetryMessage();

            _holdRetryMessage = new ChatMessage
            {
                Kind = ChatMessageKind.ResultsSummaryLink,
                ResourceKey = "UI_UploadHoldRetryText",
                Text = LocalizationResourceManager.Instance["UI_UploadHoldRetryText"]
            };
            Messages.Add(_holdRetryMessage);
        }

        private void RemoveHoldRetryMessage()
        {
            if (_holdRetryMessage == null)
                return;

            var message = _holdRetryMessage;
            _holdRetryMessage = null;

            if (MainThread.IsMainThread)
            {
                Messages.Remove(message);
                return;
            }

            MainThread.BeginInvokeOnMainThread(() => Messages.Remove(message));
        }

        /// <summary>
        /// Begins a cycle. It clears the hold state and its retry link, then checks the hold again,
        /// so an account still on hold gets a fresh notice. Otherwise it resets tags, action and
        /// composer, shows a searching prompt, and opens the picker.
        /// </summary>
        public async Task StartNewCycleAsync()
        {
            // Computed before anything is added. On the first visit the transcript is empty and
            // the initial prompt is used; after a finished cycle the transcript is kept, so the
            // follow-up prompt is chosen.
            bool isFirstCycle = Messages.Count == 0;
            _blockedByHold = false;
            RemoveHoldRetryMessage();

            if (await IsUploadOnHoldAsync())
            {
                AddHoldNotice();
                return;
            }

            _currentTagsMessage = null;
            _currentActionMessage = null;
            _actionConsumed = false;
            IsComposerEnabled = false;
            EntryText = string.Empty;

            string promptKey = isFirstCycle ? "UI_UploadSelectFilesInitialPromptText" : "UI_UploadSelectFilesPromptText";
            var selectFilesMessage = new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = promptKey,
                Text = LocalizationResourceManager.Instance[promptKey],
                IsSearching = true
            };
            Messages.Add(selectFilesMessage);

            await Task.Delay(500);
            await PickAndAnalyzeFilesAsync(selectFilesMessage);
        }

        /// <summary>
        /// Opens the multi-file picker, turns each pick into an UploadFileItem, analyses the valid
        /// ones in parallel with a shared progress bar, and ends either with a canceled notice or
        /// with a files-ready link and a tags prompt.
        /// </summary>
        private async Task PickAndAnalyzeFilesAsync(ChatMessage selectFilesMessage)
        {
            IReadOnlyList<FileResult> results = null;

            try
            {
                var picked = await FilePicker.Default.PickMultipleAsync(new PickOptions
                {
                    PickerTitle = LocalizationResourceManager.Instance["UI_UploadPageTitleText"]
                });
                // A picker exception is only logged, so it is then handled like an empty
                // selection.
                results = picked?.ToList();
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "PickFiles error: " + ex.Message);
            }

            // Covers both a dismissed picker (null) and an empty pick. SelectedFiles is left
            // untouched and the user is offered the restart link.
            if (results == null || results.Count == 0)
            {
                selectFilesMessage.IsSearching = false;
                Messages.Add(new ChatMessage
                {
                    Kind = ChatMessageKind.AssistantText,
                    ResourceKey = "UI_UploadNoFilesPickedText",
                    Text = LocalizationResourceManager.Instance["UI_UploadNoFilesPickedText"]
                });
                AddRestartLinkMessage();
                return;
            }

            // The previous cycle's items are dropped, so the Any check below only skips paths
            // repeated within this pick, compared without regard to case.
            SelectedFiles.Clear();
            var newItems = new List<UploadFileItem>();

            foreach (var result in results)
            {
                if (SelectedFiles.Any(f => f.FileInfo?.FullName?.Equals(result.FullPath, StringComparison.OrdinalIgnoreCase) ?? false))
                    continue;

                // Each item gets its own token source, so CancelAnalysis can cancel them one by
                // one. UploadFileAsync later replaces it with a fresh one for each upload attempt.
                var item = new UploadFileItem
                {
                    FileInfo = new FileInfo(result.FullPath),
                    UploadStep = "Pending",
                    Cts = new CancellationTokenSource()
                };

                // An oversized file is still listed so the user can see it. Its Error step makes
                // AnalyzeFileAsync return at once, and IsValid decides whether it is counted and
                // analysed.
                if (item.FileSizeBytes > MaxServerLimitBytes)
                {
                    item.UploadStep = "Error";
                    item.ErrorMessage = "LOCAL_FILE_TOO_LARGE";
                }

                newItems.Add(item);
                SelectedFiles.Add(item);
            }

            selectFilesMessage.IsSearching = false;

            // ProgressTotal counts the same IsValid items that are analysed below, so the bar
            // fills to exactly that count.
            var progressMessage = new ChatMessage
            {
                Kind = ChatMessageKind.FileAnalysisProgress,
                ProgressCurrent = 0,
                ProgressTotal = newItems.Count(i => i.IsValid)
            };
            Messages.Add(progressMessage);

            _analysisCancelRequested = false;
            _currentAnalysisItems = newItems;
            _currentAnalysisProgressMessage = progressMessage;
            IsAnalyzing = true;

            await Task.Delay(50);

            // Analyses run concurrently, so the shared counter is increased with Interlocked and
            // each completion posts its own count. For example, with 4 valid files and 3 finished,
            // ProgressCurrent becomes 3 and ProgressPercent 0.75.
            int completed = 0;
            await Task.WhenAll(newItems.Where(i => i.IsValid).Select(async item =>
            {
                await AnalyzeFileAsync(item);
                int done = Interlocked.Increment(ref completed);

                // Once cancel is requested, later completions leave the bar alone, since
                // CancelAnalysis has already reset it to zero.
                if (_analysisCancelRequested)
                    return;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    progressMessage.ProgressCurrent = done;
                    progressMessage.ProgressPercent = progressMessage.ProgressTotal > 0
                        ? (double)done / progressMessage.ProgressTotal
                        : 0d;
                });
            }));

            // Reached only after every analysis has finished. AnalyzeFileAsync catches
            // cancellation, so canceled items do not throw out of WhenAll.
            IsAnalyzing = false;
            _currentAnalysisItems = null;
            _currentAnalysisProgressMessage = null;
            progressMessage.IsCancelable = false;

            // On cancel all picked files are discarded, and the cycle ends with a notice and the
            // restart link.
            if (_analysisCancelRequested)
            {
                _analysisCancelRequested = false;
                SelectedFiles.Clear();
                Messages.Add(new ChatMessage
                {
                    Kind = ChatMessageKind.AssistantText,
                    ResourceKey = "UI_UploadAnalysisCanceledText",
                    Text = LocalizationResourceManager.Instance["UI_UploadAnalysisCanceledText"]
                });
                AddRestartLinkMessage();
                return;
            }

            // A count of 1 selects the singular key, while 0 or more than one selects the plural.
            // The count is stored in ResourceArgs alongside the key and formatted into the text.
            int readyCount = SelectedFiles.Count(f => f.IsValid);
            string readyKey = readyCount == 1 ? "UI_UploadFileReadyLinkText" : "UI_UploadFilesReadyLinkText";

            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.FilesReadyLink,
                ResourceKey = readyKey,
                ResourceArgs = new object[] { readyCount },
                Text = string.Format(LocalizationResourceManager.Instance[readyKey], readyCount),
                SummaryCount = readyCount
            });

            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = "UI_UploadTagsPromptText",
                Text = LocalizationResourceManager.Instance["UI_UploadTagsPromptText"]
            });

            // The composer opens only when at least one file is ready, because tags are useless
            // without something to upload.
            IsComposerEnabled = readyCount > 0;
        }

        /// <summary>
        /// Sets the cancel flag first so that finishing analyses see it, zeroes the visible
        /// progress, then cancels every item's token. An exception from one Cancel is ignored so
        /// the remaining items are still canceled.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsAnalyzing))]
        private void CancelAnalysis()
        {
            if (_currentAnalysisItems == null)
                return;

            _analysisCancelRequested = true;

            if (_currentAnalysisProgressMessage != null)
            {
                _currentAnalysisProgressMessage.ProgressCurrent = 0;
                _currentAnalysisProgressMessage.ProgressPercent = 0d;
            }

            foreach (var item in _currentAnalysisItems)
            {
                try
                {
                    item.Cts?.Cancel();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs one file through hashing, the server duplicate check, metadata extraction and, for
        /// images, preview generation. UploadStep updates are posted to the main thread, while
        /// Checksum, Metadata and previews are set directly. Items already in Error are skipped.
        /// </summary>
        private async Task AnalyzeFileAsync(UploadFileItem item)
        {
            if (item.UploadStep == "Error")
                return;

            var token = item.Cts?.Token ?? CancellationToken.None;

            MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "Pending");

            _transferActivityService.BeginTransfer();
            // Tracks whether WaitAsync succeeded, so the finally block releases only a slot that
            // was actually taken. A wait canceled while queued takes no slot.
            bool semaphoreAcquired = false;
            try
            {
                // The wait uses the item's token, so a file canceled while still queued never
                // starts hashing.
                await _analysisSemaphore.WaitAsync(token);
                semaphoreAcquired = true;

                string currentPath = item.FileInfo?.FullName;
                if (currentPath == null)
                {
                    Tracer.Log(LogLevel.Warning, LogCategory.Validation, LogCtx, "Cannot analyze file: path is null or empty");
                    MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "Error");
                    return;
                }

                MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "Hashing");

                // The lowercase hex SHA-512 value serves both as the key for the duplicate check
                // and as the identifier passed to AssociateFileAsync for duplicates.
                string checksum = await CalculateChecksumAsync(currentPath, token);
                item.Checksum = checksum;

                MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "Verifying");

                // The server lookup happens only when the session UniqueId is non-empty and
                // differs from the all-zero GUID, and the item is not canceled. Otherwise analysis
                // continues as though the file is new.
                if (!string.IsNullOrEmpty(_sessionService.UniqueId)
                    && _sessionService.UniqueId != "00000000-0000-0000-0000-000000000000"
                    && !token.IsCancellationRequested)
                {
                    // A file the server already has is marked Duplicate with full progress, and
                    // metadata and previews are skipped. UploadFileAsync later associates it by
                    // checksum instead of sending its bytes again.
                    if (await CheckIfFileExistsAsync(_sessionService.UniqueId, checksum))
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            item.UploadStep = "Duplicate";
                            await Task.Delay(100);
                            item.Progress = 100d;
                        });
                        return;
                    }
                }

                MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "ExtractingMetadata");

                item.Metadata = await _metadataService.AnalyzeFileAsync(currentPath, token);

                // Previews are built only for the image group. Every other type gets both previews
                // set to null, clearing any value the item already held.
                if (FileTypeClassifier.Classify(item.FileInfo.Extension) == FileTypeGroup.Image)
                {
                    MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "GeneratingPreviews");

                    var (tinyThumbnail, fullScreenPreview) = await _thumbnailService.GeneratePreviewsAsync(currentPath, "");
                    item.TinyThumbnail = tinyThumbnail;
                    item.FullScreenPreview = fullScreenPreview;

                    // Both previews missing is only logged, and the file still ends in
                    // ReadyToUpload.
                    if (tinyThumbnail == null && fullScreenPreview == null)
                        Tracer.Log(LogLevel.Warning, LogCategory.FileProcessing, LogCtx, "No previews generated for " + item.FileName + " (undecodable or corrupted file)");
                }
                else
                {
                    item.TinyThumbnail = null;
                    item.FullScreenPreview = null;
                }

                MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "ReadyToUpload");
            }
            catch (OperationCanceledException)
            {
                Tracer.Log(LogLevel.Info, LogCategory.FileProcessing, LogCtx, "Analysis canceled on removal: " + item.FileName);
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Analysis error: " + ex.Message);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    item.UploadStep = "Error";
                    item.ErrorMessage = "LOCAL_FILE_ANALYSIS_UNEXPECTED_ERROR";
                });
            }
            finally
            {
                if (semaphoreAcquired)
                {
                    try
                    {
                        _analysisSemaphore.Release();
                    }
                    catch
                    {
                    }
                }
                _transferActivityService.EndTransfer();
            }
        }

        /// <summary>
        /// Streams the file through SHA-512 in fixed-size chunks on a thread-pool thread, so the
        /// file is never held in memory whole. It returns 128 lowercase hex characters for the
        /// 64-byte digest. Cancellation surfaces as OperationCanceledException from ReadAsync or
        /// from the check after each chunk.
        /// </summary>
        public async Task<string> CalculateChecksumAsync(string filePath, CancellationToken ct)
        {
            return await Task.Run(async () =>
            {
                using var stream = File.OpenRead(filePath);
                using var sha512 = SHA512.Create();

                var buffer = new byte[81920];
                int bytesRead;
                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                {
                    ct.ThrowIfCancellationRequested();
                    sha512.TransformBlock(buffer, 0, bytesRead, null, 0);
                }

                // Hashing an empty final block closes the computation, and Hash is populated only
                // after this call.
                sha512.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                var hash = sha512.Hash;
                if (hash != null)
                    return Convert.ToHexStringLower(hash);

                throw new InvalidOperationException("Errore durante il calcolo dell'hash: risultato nullo.");
            }, ct);
        }

        /// <summary>
        /// Asks the server, with a POST carrying the keyauth header and a JSON body holding the
        /// checksum, whether the content is already stored. It accepts either "exists" or "Exists"
        /// in the reply. A non-success status, a missing property or any exception yields false, so
        /// the file is then handled as new.
        /// </summary>
        public async Task<bool> CheckIfFileExistsAsync(string keyauth, string checksum)
        {
            try
            {
                var client = _httpClientFactory.CreateClient("UploadClient");
                client.Timeout = TimeSpan.FromSeconds(30);

                var request = new HttpRequestMessage(HttpMethod.Post, "Content/CheckExists");
                request.Headers.Add("keyauth", keyauth);
                request.Content = JsonContent.Create(new { checksum });

                var response = await client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    using var document = JsonDocument.Parse(json);

                    if (document.RootElement.TryGetProperty("exists", out var existsElement)
                        || document.RootElement.TryGetProperty("Exists", out existsElement))
                    {
                        // GetBoolean throws if the value is not a JSON true or false. The catch
                        // below turns that into false.
                        return existsElement.GetBoolean();
                    }

                    Tracer.Log(LogLevel.Warning, LogCategory.Exception, LogCtx, "CheckIfFileExistsAsync: risposta 200 senza proprieta' 'exists'/'Exists'. Body: " + json);
                    return false;
                }

                string body = await response.Content.ReadAsStringAsync();
                Tracer.Log(LogLevel.Warning, LogCategory.Exception, LogCtx, $"CheckIfFileExistsAsync: status {(int)response.StatusCode} {response.ReasonPhrase}. Body: {body}");
                return false;
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "CheckIfFileExistsAsync: eccezione " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Hands the SelectedFiles collection itself, not a copy, to the session for the file grid,
        /// so later removals by uploads show up there too.
        /// </summary>
        public void PrepareFileGridNavigation()
        {
            _sessionService.PendingUploadFiles = SelectedFiles;
        }

        /// <summary>
        /// Sending requires an enabled composer, no active voice capture, and some non-blank text.
        /// </summary>
        private bool CanSendMessage()
        {
            return IsComposerEnabled && !IsListening && !string.IsNullOrWhiteSpace(EntryText);
        }

        /// <summary>
        /// Clears the entry before awaiting extraction, which also re-evaluates CanExecute, so the
        /// same text cannot be sent twice while the service call runs.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSendMessage))]
        private async Task SendMessageAsync()
        {
            string text = EntryText.Trim();
            EntryText = string.Empty;
            await ExtractAndAddTagsAsync(text);
        }

        /// <summary>
        /// A short vibration confirms that capture began. Devices without vibration throw
        /// FeatureNotSupportedException, which is ignored.
        /// </summary>
        private static void VibrateListeningStarted()
        {
            try
            {
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(150));
            }
            catch (FeatureNotSupportedException)
            {
            }
        }

        /// <summary>
        /// Marks the microphone unavailable until a later permission check reads Granted, and
        /// explains in the transcript how to grant it, with one text for iOS and another for every
        /// other platform.
        /// </summary>
        private void OnMicrophonePermissionDenied()
        {
            IsMicrophoneAvailable = false;

            string key = DeviceInfo.Current.Platform == DevicePlatform.iOS
                ? "UI_MicrophonePermissionDeniedIosText"
                : "UI_MicrophonePermissionDeniedAndroidText";

            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = key,
                Text = LocalizationResourceManager.Instance[key]
            });
        }

        /// <summary>
        /// Only checks, and never prompts, when the microphone is currently marked unavailable. It
        /// never sets the flag to false, and a failed check is only logged.
        /// </summary>
        public async Task RefreshMicrophoneAvailabilityAsync()
        {
            if (IsMicrophoneAvailable)
                return;

            try
            {
                if (await Permissions.CheckStatusAsync<Permissions.Microphone>() == PermissionStatus.Granted)
                    IsMicrophoneAvailable = true;
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.Exception, LogCtx, "Microphone permission re-check failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts voice capture when the composer is open and no capture runs. A fresh start token
        /// replaces the previous one, so a button release during the permission prompts cancels
        /// this start. The language comes from the two-letter code of the current culture, so en-US
        /// becomes en.
        /// </summary>
        [RelayCommand]
        private async Task StartListeningAsync()
        {
            if (IsListening || !IsComposerEnabled || !IsMicrophoneAvailable)
                return;

            _startFlowCts?.Cancel();
            _startFlowCts?.Dispose();
            _startFlowCts = new CancellationTokenSource();
            var startToken = _startFlowCts.Token;

            var microphonePermissionStatus = await Permissions.RequestAsync<Permissions.Microphone>();
            // The speech permission request is not tied to the start token, so a release does not
            // cut the prompt short. The token is checked once both prompts have returned.
            bool speechPermissionGranted = await _speechToText.RequestPermissions(CancellationToken.None);

            if (microphonePermissionStatus != PermissionStatus.Granted || !speechPermissionGranted)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.Validation, LogCtx, "Microphone permission denied by the user");
                OnMicrophonePermissionDenied();
                return;
            }

            // A release during the prompts leaves nothing to tear down, because no session,
            // handler or idle change has been set up yet.
            if (startToken.IsCancellationRequested)
            {
                Tracer.Log(LogLevel.Info, LogCategory.FileProcessing, LogCtx, "Avvio abortito: rilascio del pulsante microfono arrivato durante l'attesa dei permessi.");
                return;
            }

            var currentCulture = CultureInfo.CurrentCulture;
            var sttCulture = new CultureInfo(currentCulture.TwoLetterISOLanguageName);

            // A leftover session is canceled and disposed, and a fixed 200 ms pause passes before
            // the new session starts.
            if (_sttTokenSource != null)
            {
                _sttTokenSource.Cancel();
                _sttTokenSource.Dispose();
                _sttTokenSource = null;
                await Task.Delay(200);
            }

            _sttTokenSource = new CancellationTokenSource();
            // The handler is attached before listening starts so a fast result cannot be missed.
            // It is detached by OnRecognitionResultCompleted or AbortListeningSession.
            _speechToText.RecognitionResultCompleted += OnRecognitionResultCompleted;

            _idleService.SetEnabled(false);
            _idleSuspendedByListening = true;

            try
            {
                // Setting IsListening before the await disables sending and makes a second start
                // return early. Partial results are off, so only the final result event arrives.
                IsListening = true;
                await _speechToText.StartListenAsync(new SpeechToTextOptions
                {
                    Culture = sttCulture,
                    ShouldReportPartialResults = false
                }, _sttTokenSource.Token);

                // The indicator and vibration appear only if the session is still on and the
                // button was not released meanwhile. A release during startup is handled by
                // StopListeningAsync.
                if (IsListening && !startToken.IsCancellationRequested)
                {
                    ShowListeningIndicator();
                    VibrateListeningStarted();
                }
            }
            catch (OperationCanceledException)
            {
                AbortListeningSession();
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Error starting STT listening (" + ex.GetType().Name + "): " + ex.Message);
                AbortListeningSession();
            }
        }

        /// <summary>
        /// Cancels any start still in progress first. With no running session it stops there.
        /// Otherwise it waits a fixed 1500 ms, asks the recognizer to stop with the session's own
        /// token, and then tears everything down.
        /// </summary>
        [RelayCommand]
        private async Task StopListeningAsync()
        {
            _startFlowCts?.Cancel();

            if (_sttTokenSource == null)
                return;

            await Task.Delay(1500);

            try
            {
                await _speechToText.StopListenAsync(_sttTokenSource.Token);
            }
            catch (Exception ex)
            {
                // A failed stop is only logged, and the teardown below still runs.
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Error stopping STT listening: " + ex.Message);
            }

            AbortListeningSession();
            await Task.Delay(200);
        }

        /// <summary>
        /// Handles the recognizer's final result. It clears the listening state and unsubscribes,
        /// since each session delivers one result. Non-blank successful text goes to tag extraction
        /// without being awaited; anything else logs any exception and shows the not-understood
        /// reply. The token source and idle suspension remain until AbortListeningSession runs.
        /// </summary>
        private void OnRecognitionResultCompleted(object sender, SpeechToTextRecognitionResultCompletedEventArgs e)
        {
            IsListening = false;
            HideListeningIndicator();
            _speechToText.RecognitionResultCompleted -= OnRecognitionResultCompleted;

            if ((e.RecognitionResult?.IsSuccessful ?? false) && !string.IsNullOrWhiteSpace(e.RecognitionResult.Text))
            {
                _ = ExtractAndAddTagsAsync(e.RecognitionResult.Text.Trim());
                return;
            }

            if (e.RecognitionResult?.Exception != null)
                Tracer.Log(LogLevel.Warning, LogCategory.Exception, LogCtx, "Speech recognition failed: " + e.RecognitionResult.Exception.Message);

            AddNotUnderstoodMessage();
        }

        /// <summary>
        /// Shared fallback reply for failed recognition and for text that yields no tags.
        /// </summary>
        private void AddNotUnderstoodMessage()
        {
            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = "UI_ChatNotUnderstaningMessageText",
                Text = LocalizationResourceManager.Instance["UI_ChatNotUnderstaningMessageText"]
            });
        }

        /// <summary>
        /// Echoes the user text, makes sure the cycle has one pills message, and asks the service
        /// for tags. New tags merge in without regard to case, so "Beach" already present keeps
        /// "beach" out. The first non-empty tag set adds the upload action, and later calls only
        /// toggle it until it is used.
        /// </summary>
        private async Task ExtractAndAddTagsAsync(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            Messages.Add(new ChatMessage { Kind = ChatMessageKind.UserText, Text = text });

            bool pillsCreatedNow = false;
            if (_currentTagsMessage == null)
            {
                _currentTagsMessage = new ChatMessage { Kind = ChatMessageKind.TagPills };
                Messages.Add(_currentTagsMessage);
                pillsCreatedNow = true;
            }

            IEnumerable<string> extracted = null;
            try
            {
                var result = await _tagExtractionService.ExtractTagsAsync(new TagExtractionRequest
                {
                    Keyauth = _sessionService.UniqueId,
                    Text = text
                });

                // Only a successful result with at least one tag counts. Both an empty list and an
                // exception leave extracted null.
                if (result.RetCode == ReturnCode.OPERATION_OK && result.Data != null && result.Data.Count > 0)
                    extracted = result.Data;
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Tag extraction failed: " + ex.Message);
            }

            if (extracted == null)
            {
                // The pills message is removed only if this call created it and it is still empty,
                // so pills from earlier messages stay visible after a failed extraction.
                if (pillsCreatedNow)
                {
                    var tagsMessage = _currentTagsMessage;
                    if (tagsMessage?.Tags != null && tagsMessage.Tags.Count == 0)
                    {
                        Messages.Remove(tagsMessage);
                        _currentTagsMessage = null;
                    }
                }

                AddNotUnderstoodMessage();
                return;
            }

            foreach (var tag in extracted)
            {
                if (!_currentTagsMessage.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase))
                    _currentTagsMessage.Tags.Add(tag);
            }

            // The action is created once per cycle. After that, only its enabled state follows
            // whether any tags remain, and nothing changes once the action is consumed.
            if (_currentActionMessage == null && _currentTagsMessage.Tags.Count > 0)
            {
                _currentActionMessage = new ChatMessage
                {
                    Kind = ChatMessageKind.UploadAction,
                    ResourceKey = "UI_UploadStartActionText",
                    Text = LocalizationResourceManager.Instance["UI_UploadStartActionText"]
                };
                Messages.Add(_currentActionMessage);
            }
            else if (_currentActionMessage != null && !_actionConsumed)
                _currentActionMessage.IsActionEnabled = _currentTagsMessage.Tags.Count > 0;
        }

        /// <summary>
        /// Removes a pill and, unless the upload already started, disables the action when no tags
        /// are left.
        /// </summary>
        [RelayCommand]
        public void RemoveTag(string tag)
        {
            _currentTagsMessage?.Tags.Remove(tag);

            if (_currentActionMessage != null && !_actionConsumed)
                _currentActionMessage.IsActionEnabled = (_currentTagsMessage?.Tags.Count ?? 0) > 0;
        }

        /// <summary>
        /// Runs the upload for the current cycle. The action is marked consumed before the hold
        /// check, so double taps cannot start two runs. Tags are joined with spaces, so beach and
        /// family give "beach family", and an empty set sends "default". The run ends with a
        /// snackbar and either a hold notice, a stopped notice or a completion message.
        /// </summary>
        [RelayCommand]
        public async Task StartUploadAsync()
        {
            if (_currentActionMessage == null || _actionConsumed)
                return;

            _actionConsumed = true;
            _currentActionMessage.IsActionEnabled = false;
            IsComposerEnabled = false;
            _uploadOnHoldDetected = false;

            if (await IsUploadOnHoldAsync())
            {
                AddHoldNotice();
                return;
            }

            string tags = _currentTagsMessage?.Tags is { Count: > 0 }
                ? string.Join(' ', _currentTagsMessage.Tags)
                : "default";

            // The snapshot fixes the set of files for this run. Successful uploads removing items
            // from SelectedFiles do not change the loop.
            var filesSnapshot = SelectedFiles.Where(f => f.IsValid).ToList();

            var progressMessage = new ChatMessage
            {
                Kind = ChatMessageKind.UploadProgress,
                ProgressPercent = 0d,
                ProgressCurrent = 0,
                ProgressTotal = filesSnapshot.Count
            };
            Messages.Add(progressMessage);

            // Fresh per-run state. Setting the progress message and item list marks the run active
            // for TogglePauseUpload, StopUpload and HasEnoughSpaceToResumeAsync.
            _uploadStopRequested = false;
            _pauseGate = null;
            _outOfSpaceNotified = false;
            _currentUploadProgressMessage = progressMessage;
            _currentUploadItems = filesSnapshot;

            // Every per-file Progress change recomputes the average over the whole snapshot.
            PropertyChangedEventHandler progressHandler = (s, e) =>
            {
                if (e.PropertyName == "Progress")
                    UpdateGlobalProgress(progressMessage, filesSnapshot);
            };

            foreach (var file in filesSnapshot)
                file.PropertyChanged += progressHandler;

            // Shows one "lost" message per outage, and a "restored" message only after a "lost"
            // was shown. The flag is read and written only inside main-thread callbacks.
            bool connectivityLostMessageShown = false;
            EventHandler<bool> connectivityHandler = (s, isConnected) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (!isConnected && !connectivityLostMessageShown)
                    {
                        connectivityLostMessageShown = true;
                        Messages.Add(new ChatMessage
                        {
                            Kind = ChatMessageKind.AssistantText,
                            ResourceKey = "UI_UploadConnectivityLostText",
                            Text = LocalizationResourceManager.Instance["UI_UploadConnectivityLostText"]
                        });
                        return;
                    }

                    if (isConnected && connectivityLostMessageShown)
                    {
                        connectivityLostMessageShown = false;
                        Messages.Add(new ChatMessage
                        {
                            Kind = ChatMessageKind.AssistantText,
                            ResourceKey = "UI_UploadConnectivityRestoredText",
                            Text = LocalizationResourceManager.Instance["UI_UploadConnectivityRestoredText"]
                        });
                    }
                });
            };
            _connectivityProvider.ConnectivityChanged += connectivityHandler;

            bool hasErrors = false;
            int completedFiles = 0;

            try
            {
                // With simultaneous transfers on and 8 cores, 4 files upload at once; with 1 core,
                // Math.Max(1, 0) keeps it at 1. With the setting off, files go one by one.
                int maxParallel = _uploadSettings.SimultaneousFilesTransfer ? Math.Max(1, Environment.ProcessorCount / 2) : 1;
                using (var semaphore = new SemaphoreSlim(maxParallel))
                {
                    await Task.WhenAll(filesSnapshot.Select(async file =>
                    {
                        await semaphore.WaitAsync();
                        bool started = false;
                        bool succeeded = false;
                        try
                        {
                            // Retry loop per file. Each pass waits while paused, gives up on a
                            // stop request, then uploads. Success and Failed end the loop, while a
                            // quota rejection pauses the whole run and loops, so the file waits at
                            // the gate and is retried after the user resumes.
                            while (true)
                            {
                                await WaitIfPausedAsync();

                                if (_uploadStopRequested)
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        file.UploadStep = "Canceled";
                                        file.Progress = 0d;
                                    });
                                    return;
                                }

                                // Marks that an upload was attempted. A file stopped before any
                                // attempt is not counted as completed.
                                started = true;
                                var outcome = await UploadFileAsync(file, tags);

                                if (outcome == UploadOutcome.Success)
                                {
                                    succeeded = true;
                                    break;
                                }

                                if (outcome == UploadOutcome.Failed)
                                {
                                    hasErrors = true;
                                    break;
                                }

                                PauseForOutOfSpace();
                            }
                        }
                        finally
                        {
                            // The slot is released before counting. A file counts as completed
                            // when it was attempted and either succeeded or no stop was requested,
                            // so failed files still advance the counter while files cut short by a
                            // stop do not.
                            semaphore.Release();

                            if (started && (succeeded || !_uploadStopRequested))
                            {
                                int done = Interlocked.Increment(ref completedFiles);
                                MainThread.BeginInvokeOnMainThread(() => progressMessage.ProgressCurrent = done);
                            }
                        }
                    }));
                }
            }
            finally
            {
                // Handlers are detached even if a worker throws, so neither the files nor the
                // connectivity provider keep calling into this finished run.
                foreach (var file in filesSnapshot)
                    file.PropertyChanged -= progressHandler;

                _connectivityProvider.ConnectivityChanged -= connectivityHandler;
            }

            progressMessage.IsCancelable = false;
            progressMessage.IsPaused = false;

            // The stop flag is read before the reset below. Releasing the gate and clearing the
            // run fields ends the active run, so later pause and stop calls do nothing.
            bool stopped = _uploadStopRequested;
            ReleasePauseGate();
            _currentUploadProgressMessage = null;
            _currentUploadItems = null;
            _uploadStopRequested = false;

            if (stopped)
            {
                Messages.Add(new ChatMessage
                {
                    Kind = ChatMessageKind.AssistantText,
                    ResourceKey = "UI_UploadStoppedText",
                    Text = LocalizationResourceManager.Instance["UI_UploadStoppedText"]
                });
                AddRestartLinkMessage();
                return;
            }

            // The bar is filled completely even when some files failed, since the outcome is
            // reported by the snackbar and the message that follow.
            progressMessage.ProgressPercent = 1d;
            progressMessage.ProgressCurrent = progressMessage.ProgressTotal;

            // A hold takes priority over errors, and errors over success. The last argument
            // differs per case: 8, 30 and 1.
            if (_uploadOnHoldDetected)
                await _alertService.ShowWarningSnackbar(LocalizationResourceManager.Instance["UI_UploadOnHoldText"], null, null, 8);
            else if (hasErrors)
                await _alertService.ShowErrorSnackbar(LocalizationResourceManager.Instance["UI_UploadFilesUnsuccessfulText"], null, null, 30);
            else
                await _alertService.ShowSuccessSnackbar(LocalizationResourceManager.Instance["UI_UploadFilesSuccessText"], null, null, 1);

            // A hold ends the run with the hold notice and its retry link instead of the restart
            // link.
            if (_uploadOnHoldDetected)
            {
                AddHoldNotice();
                return;
            }

            string completedKey = hasErrors ? "UI_UploadCycleCompletedWithErrorsText" : "UI_UploadCycleCompletedText";
            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.AssistantText,
                ResourceKey = completedKey,
                Text = LocalizationResourceManager.Instance[completedKey]
            });
            AddRestartLinkMessage();
        }

        /// <summary>
        /// True only when subscription info is returned with OnHold set. A failed lookup is logged
        /// and counts as not on hold.
        /// </summary>
        private async Task<bool> IsUploadOnHoldAsync()
        {
            try
            {
                var info = await _subscriptionService.GetInfo(_sessionService.UniqueId);
                return info != null && info.OnHold;
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.Subscription, LogCtx, "On-hold check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The first tap creates the gate; the check is repeated under the lock because
        /// PauseForOutOfSpace may create it at the same moment. Files already uploading continue,
        /// and workers stop at their next WaitIfPausedAsync. A later tap resumes only if free space
        /// covers the pending bytes; otherwise it warns and stays paused.
        /// </summary>
        [RelayCommand]
        private async Task TogglePauseUpload()
        {
            var message = _currentUploadProgressMessage;
            if (message == null || _uploadStopRequested)
                return;

            if (_pauseGate == null)
            {
                lock (_pauseLock)
                {
                    if (_pauseGate == null)
                        _pauseGate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }

                message.IsPaused = true;
                return;
            }

            if (!await HasEnoughSpaceToResumeAsync())
            {
                _outOfSpaceNotified = true;
                await _alertService.ShowWarningSnackbar(LocalizationResourceManager.Instance["UI_UploadOutOfSpaceText"], null, null, 10);
                return;
            }

            _outOfSpaceNotified = false;
            ReleasePauseGate();
            message.IsPaused = false;
        }

        /// <summary>
        /// Called from upload workers after a quota rejection. It creates the gate if none exists
        /// and warns only once until the user resumes with enough space. The paused state and
        /// snackbar are posted to the main thread.
        /// </summary>
        private void PauseForOutOfSpace()
        {
            bool notify;
            var message = _currentUploadProgressMessage;
            if (message == null || _uploadStopRequested)
                return;

            lock (_pauseLock)
            {
                if (_pauseGate == null)
                    _pauseGate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                notify = !_outOfSpaceNotified;
                _outOfSpaceNotified = true;
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                message.IsPaused = true;
                if (notify)
                    await _alertService.ShowWarningSnackbar(LocalizationResourceManager.Instance["UI_UploadOutOfSpaceText"], null, null, 10);
            });
        }

        /// <summary>
        /// Sums the sizes of run files that are still in SelectedFiles and not in Error or
        /// Canceled. Succeeded files were removed, so they are left out. For example, 300 MB and
        /// 200 MB pending against 400 MB free gives false. A missing or failed summary, or an
        /// exception, allows the resume.
        /// </summary>
        private async Task<bool> HasEnoughSpaceToResumeAsync()
        {
            try
            {
                var summary = await _storageStatisticsService.GetStorageSummary(new SpaceDetailsRequest
                {
                    Keyauth = _sessionService.UniqueId
                });

                if (summary == null || summary.RetCode != ReturnCode.OPERATION_OK || summary.Data == null)
                    return true;

                long pendingBytes = (_currentUploadItems ?? new List<UploadFileItem>())
                    .Where(f =>
                    {
                        if (SelectedFiles.Contains(f))
                        {
                            string step = f.UploadStep;
                            return step != "Error" && step != "Canceled";
                        }
                        return false;
                    })
                    .Sum(f => f.FileSizeBytes);

                return summary.Data.Free >= pendingBytes;
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.Subscription, LogCtx, "Free-space check failed: " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Asks for confirmation through the first window's page and stops the run only on yes. It
        /// does nothing without an active run, after a stop was requested, or when no page exists.
        /// </summary>
        public async Task ConfirmAndStopUploadAsync()
        {
            if (_currentUploadProgressMessage == null || _uploadStopRequested)
                return;

            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page == null)
                return;

            bool confirmed = await page.DisplayAlertAsync(
                LocalizationResourceManager.Instance["UI_ConfirmTitleText"],
                LocalizationResourceManager.Instance["UI_UploadStopConfirmText"],
                LocalizationResourceManager.Instance["UI_YesNormalText"],
                LocalizationResourceManager.Instance["UI_NoNormalText"]);

            if (confirmed)
                StopUpload();
        }

        /// <summary>
        /// The flag is set before the gate is released, so woken workers see the stop and mark
        /// their files Canceled instead of uploading. Each item's upload is then canceled, and an
        /// exception from one item does not keep the rest from being canceled.
        /// </summary>
        private void StopUpload()
        {
            var message = _currentUploadProgressMessage;
            if (message == null || _uploadStopRequested)
                return;

            _uploadStopRequested = true;
            message.IsCancelable = false;
            message.IsPaused = false;
            ReleasePauseGate();

            var items = _currentUploadItems;
            if (items == null)
                return;

            foreach (var item in items)
            {
                try
                {
                    item.CancelUpload();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loops because a new gate can appear after the awaited one completes, when the user
        /// pauses again or a quota rejection re-pauses. It returns once no gate exists or a stop
        /// was requested.
        /// </summary>
        private async Task WaitIfPausedAsync()
        {
            while (true)
            {
                var gate = _pauseGate;
                if (gate == null || _uploadStopRequested)
                    break;

                await gate.Task;
            }
        }

        /// <summary>
        /// The field is cleared before the gate completes, so woken workers read null and continue.
        /// The gate was created with RunContinuationsAsynchronously, so the waiting workers do not
        /// resume inline on the caller's thread.
        /// </summary>
        private void ReleasePauseGate()
        {
            var gate = _pauseGate;
            _pauseGate = null;
            if (gate == null)
                return;

            gate.TrySetResult(true);
        }

        /// <summary>
        /// Averages per-file percentages into a 0 to 1 fraction. For example, two files at 50 and
        /// 100 give 0.75. An empty list leaves the bar unchanged.
        /// </summary>
        private void UpdateGlobalProgress(ChatMessage progressMessage, List<UploadFileItem> files)
        {
            if (files.Count == 0)
                return;

            double average = files.Average(f => f.Progress) / 100d;
            MainThread.BeginInvokeOnMainThread(() => progressMessage.ProgressPercent = average);
        }

        /// <summary>
        /// Makes one upload attempt and returns Success, Failed or QuotaRejected. Duplicates are
        /// linked by checksum through AssociateFileAsync; other files are sent with a progress
        /// callback. Each attempt gets a new token source, canceled at once if a stop is already
        /// requested. The item is removed from SelectedFiles on success.
        /// </summary>
        private async Task<UploadOutcome> UploadFileAsync(UploadFileItem item, string tags)
        {
            if (item.FileInfo == null)
                return UploadOutcome.Failed;

            // Without a non-empty session UniqueId that differs from the all-zero GUID, the
            // attempt fails at once without changing the item's step.
            if (string.IsNullOrEmpty(_sessionService.UniqueId) || _sessionService.UniqueId == "00000000-0000-0000-0000-000000000000")
                return UploadOutcome.Failed;

            // Read before the step is overwritten with Uploading. It selects the association path
            // and the step restored after a quota rejection.
            bool isDuplicate = item.UploadStep == "Duplicate";
            item.IsUploading = true;
            item.UploadStep = "Uploading";
            item.Cts = new CancellationTokenSource();

            if (_uploadStopRequested)
                item.Cts.Cancel();

            item.ErrorMessage = null;
            _transferActivityService.BeginTransfer();

            try
            {
                try
                {
                    ServiceOperationResult result;
                    if (isDuplicate)
                    {
                        result = await _contentInfoService.AssociateFileAsync(_sessionService.UniqueId, tags, item.Checksum ?? string.Empty, item.Cts.Token);
                    }
                    else
                    {
                        result = await _contentTransferService.UploadFileAsync(_sessionService.UniqueId, tags, item, (sent, total) =>
                        {
                            // Progress is a percentage posted to the main thread: 250 of 1000
                            // bytes gives 25. A zero total shows 0.
                            MainThread.BeginInvokeOnMainThread(() =>
                                item.Progress = total > 0 ? (double)sent / total * 100d : 0d);
                        }, item.Cts.Token);
                    }

                    // Technical errors go to the shared handler first. A Canceled kind leaves the
                    // file Canceled with no message, and any other kind shows the error kind and
                    // message.
                    if (_errorHandler.IsTechnicalError(result))
                    {
                        await _errorHandler.HandleTechnicalErrorAsync(result);
                        bool canceled = result.ErrorKind == ServiceErrorKind.Canceled;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            item.UploadStep = canceled ? "Canceled" : "Error";
                            item.ErrorMessage = canceled ? null : $"{result.ErrorKind}: {result.Message}";
                            item.Progress = 0d;
                        });
                        return UploadOutcome.Failed;
                    }

                    if (result.RetCode == ReturnCode.OPERATION_OK)
                    {
                        MainThread.BeginInvokeOnMainThread(() => SelectedFiles.Remove(item));
                        return UploadOutcome.Success;
                    }

                    // The error key prefers RetCodeConstant, then the message, then
                    // ERROR_SERVER_GENERIC.
                    string errorKey = string.IsNullOrWhiteSpace(result.RetCodeConstant)
                        ? result.Message ?? "ERROR_SERVER_GENERIC"
                        : result.RetCodeConstant;

                    if (errorKey == "ERROR_UPLOAD_ON_HOLD")
                        _uploadOnHoldDetected = true;

                    // Unless a stop was requested, a quota rejection restores the item to
                    // Duplicate or ReadyToUpload with zero progress so it can be retried after
                    // resuming. Under a stop it falls through to Error.
                    if (errorKey == "ERROR_INSUFFICIENT_QUOTA" && !_uploadStopRequested)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            item.UploadStep = isDuplicate ? "Duplicate" : "ReadyToUpload";
                            item.ErrorMessage = null;
                            item.Progress = 0d;
                        });
                        return UploadOutcome.QuotaRejected;
                    }

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        item.UploadStep = "Error";
                        item.ErrorMessage = errorKey;
                        item.Progress = 0d;
                    });
                    return UploadOutcome.Failed;
                }
                catch (OperationCanceledException)
                {
                    MainThread.BeginInvokeOnMainThread(() => item.UploadStep = "Canceled");
                    return UploadOutcome.Failed;
                }
                catch (Exception ex)
                {
                    Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, "Upload error: " + ex.Message);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        item.UploadStep = "Error";
                        item.ErrorMessage = ex.GetType().Name + ": " + ex.Message;
                    });
                    return UploadOutcome.Failed;
                }
            }
            finally
            {
                _transferActivityService.EndTransfer();
                item.IsUploading = false;
            }
        }

        /// <summary>
        /// Link that ends a cycle. Tapping it leads to RestartCycleAsync.
        /// </summary>
        private void AddRestartLinkMessage()
        {
            Messages.Add(new ChatMessage
            {
                Kind = ChatMessageKind.ResultsSummaryLink,
                ResourceKey = "UI_UploadRestartLinkText",
                Text = LocalizationResourceManager.Instance["UI_UploadRestartLinkText"]
            });
        }

        /// <summary>
        /// While a hold blocks the flow, the restart goes through the hold recheck with its
        /// warning. Otherwise it starts a new cycle directly.
        /// </summary>
        public async Task RestartCycleAsync()
        {
            if (_blockedByHold)
                await RetryAfterHoldAsync();
            else
                await StartNewCycleAsync();
        }

        /// <summary>
        /// Makes the next Cleanup skip its teardown, for a navigation that should keep listening
        /// state intact.
        /// </summary>
        public void SuppressNextCleanup()
        {
            _suppressNextCleanup = true;
        }

        /// <summary>
        /// Always marks the page hidden. Unless suppressed, it cancels and disposes any pending
        /// start and ends listening. The transcript and files are kept, so EnsureFlowStarted
        /// resumes the same conversation.
        /// </summary>
        public void Cleanup()
        {
            _isPageVisible = false;

            if (_suppressNextCleanup)
            {
                _suppressNextCleanup = false;
                return;
            }

            _startFlowCts?.Cancel();
            _startFlowCts?.Dispose();
            _startFlowCts = null;
            AbortListeningSession();
        }

        /// <summary>
        /// Cancels any pending start and ends listening, but keeps the start token source. The next
        /// StartListeningAsync or Cleanup disposes it.
        /// </summary>
        public void OnAppSleep()
        {
            _startFlowCts?.Cancel();
            AbortListeningSession();
        }

        /// <summary>
        /// Result of one upload attempt. QuotaRejected makes the worker pause the run and try the
        /// same file again.
        /// </summary>
        private enum UploadOutcome
        {
            Success = 0,
            Failed = 1,
            QuotaRejected = 2,
        }
    }
}
