// Stand-in for CommunityToolkit.Maui: the builder plug-ins, Snackbar and Toast (each shown writes one line to
// standard output), speech to text (the microphone: the words heard come from the environment variable
// OBLEVEX_SPEECH_TEXT), MediaElement/MediaSource (plays nothing, keeps its state) and InvertedBoolConverter.
using System.Globalization;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public partial class Options { }

    public partial class MediaElementOptions { }

    public static partial class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options> options = null)
        {
            // Only runs the options callback on a fresh Options and hands the builder back.
            // Nothing is registered on the builder, whereas the toolkit's own call sets up its
            // handlers and services.
            options?.Invoke(new Options());
            return builder;
        }

        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder, Action<MediaElementOptions> options = null)
        {
            // Likewise only runs the callback; no MediaElement handler is added to the builder.
            options?.Invoke(new MediaElementOptions());
            return builder;
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public partial interface IAlert
    {
        Task Show(CancellationToken token = default);
    }

    public partial interface ISnackbar : IAlert { }

    public partial interface IToast : IAlert { }

    public partial class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
    }

    public enum SpeechToTextState { Stopped, Listening }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    /// <summary>Namespace placeholder: the app names this namespace in a using.</summary>
    public static partial class PrimitivesPlaceholder { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>Namespace placeholder: the app names this namespace in a using.</summary>
    public static partial class ObservableCollectionExtensions { }
}

namespace CommunityToolkit.Maui.Alerts
{
    public partial class Snackbar : ISnackbar
    {
        public string Text { get; init; }
        public Action Action { get; init; }
        public string ActionButtonText { get; init; } = "OK";
        public TimeSpan Duration { get; init; } = TimeSpan.FromSeconds(3);
        public IView Anchor { get; init; }
        public SnackbarOptions VisualOptions { get; init; } = new SnackbarOptions();

        public static ISnackbar Make(string message, Action action = null, string actionButtonText = "OK", TimeSpan? duration = null,
            SnackbarOptions visualOptions = null, IView anchor = null)
            => new Snackbar
            {
                Text = message, Action = action, ActionButtonText = actionButtonText, Duration = duration ?? TimeSpan.FromSeconds(3),
                VisualOptions = visualOptions ?? new SnackbarOptions(), Anchor = anchor,
            };

        public Task Show(CancellationToken token = default)
        {
            // A console line takes the place of the bar on screen and the token is not used. There
            // is no button to tap, so Action is never invoked here.
            Console.WriteLine($"[snackbar] {Text}" + (Action != null ? $" [{ActionButtonText}]" : ""));
            return Task.CompletedTask;
        }
    }

    public partial class Toast : IToast
    {
        public string Text { get; init; }

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Media
{
    public partial class SpeechToTextOptions
    {
        public CultureInfo Culture { get; init; } = CultureInfo.CurrentCulture;
        public bool ShouldReportPartialResults { get; init; } = true;
    }

    public partial record SpeechToTextResult(string Text, Exception Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    public partial class SpeechToTextRecognitionResultUpdatedEventArgs : EventArgs
    {
        public SpeechToTextRecognitionResultUpdatedEventArgs(string recognitionResult) => RecognitionResult = recognitionResult;
        public string RecognitionResult { get; }
    }

    public partial class SpeechToTextRecognitionResultCompletedEventArgs : EventArgs
    {
        public SpeechToTextRecognitionResultCompletedEventArgs(SpeechToTextResult recognitionResult) => RecognitionResult = recognitionResult;
        public SpeechToTextResult RecognitionResult { get; }
    }

    public partial interface ISpeechToText : IAsyncDisposable
    {
        event EventHandler<SpeechToTextRecognitionResultCompletedEventArgs> RecognitionResultCompleted;
        Task<bool> RequestPermissions(CancellationToken cancellationToken = default);
        Task StartListenAsync(SpeechToTextOptions options, CancellationToken cancellationToken = default);
        Task StopListenAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The microphone: what is "heard" while listening is the text of the environment variable OBLEVEX_SPEECH_TEXT
    /// (read when listening starts); stopping completes the recognition with it.
    /// </summary>
    public partial class SpeechToTextImplementation : ISpeechToText
    {
        string _heard;

        public CommunityToolkit.Maui.Core.SpeechToTextState CurrentState { get; private set; }
        public event EventHandler<SpeechToTextRecognitionResultUpdatedEventArgs> RecognitionResultUpdated;
        public event EventHandler<SpeechToTextRecognitionResultCompletedEventArgs> RecognitionResultCompleted;

        /// <summary>
        /// Always grants, without asking the user as the platform does.
        /// </summary>
        public Task<bool> RequestPermissions(CancellationToken cancellationToken = default) => Task.FromResult(true);

        public Task StartListenAsync(SpeechToTextOptions options, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _heard = Environment.GetEnvironmentVariable("OBLEVEX_SPEECH_TEXT") ?? "";
            CurrentState = CommunityToolkit.Maui.Core.SpeechToTextState.Listening;
            Console.WriteLine($"[speech] listening ({options?.Culture?.Name})");
            // The whole heard text is reported once, when listening starts, rather than as partial
            // results that grow while the user speaks.
            if (options?.ShouldReportPartialResults == true && _heard.Length > 0)
                RecognitionResultUpdated?.Invoke(this, new SpeechToTextRecognitionResultUpdatedEventArgs(_heard));
            return Task.CompletedTask;
        }

        public Task StopListenAsync(CancellationToken cancellationToken = default)
        {
            if (CurrentState != CommunityToolkit.Maui.Core.SpeechToTextState.Listening)
                return Task.CompletedTask;
            CurrentState = CommunityToolkit.Maui.Core.SpeechToTextState.Stopped;
            Console.WriteLine($"[speech] heard: {_heard}");
            RecognitionResultCompleted?.Invoke(this, new SpeechToTextRecognitionResultCompletedEventArgs(new SpeechToTextResult(_heard, null)));
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    public static partial class SpeechToText
    {
        public static ISpeechToText Default { get; set; } = new SpeechToTextImplementation();
    }
}

namespace CommunityToolkit.Maui.Views
{
    public enum MediaElementState { None, Opening, Buffering, Playing, Paused, Stopped, Failed }

    public abstract partial class MediaSource : Element
    {
        public static MediaSource FromFile(string path) => new FileMediaSource { Path = path };
    }

    public sealed partial class FileMediaSource : MediaSource
    {
        public string Path { get; set; }
    }

    /// <summary>A media player view: plays nothing, but keeps its source and state as a player would.</summary>
    public partial class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement), null,
            propertyChanged: (b, o, n) => ((MediaElement)b).OnSourceChanged((MediaSource)n));

        public event EventHandler StateChanged;

        public MediaSource Source { get => (MediaSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool ShouldAutoPlay { get; set; }
        public TimeSpan Position { get; private set; }
        public MediaElementState CurrentState { get; private set; }

        void OnSourceChanged(MediaSource source)
        {
            Position = TimeSpan.Zero;
            // The state jumps straight to Playing or Stopped, with no Opening or Buffering
            // between. Position stays at zero, since nothing plays.
            SetState(source == null ? MediaElementState.None : ShouldAutoPlay ? MediaElementState.Playing : MediaElementState.Stopped);
        }

        void SetState(MediaElementState state)
        {
            if (CurrentState == state)
                return;
            CurrentState = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            Position = TimeSpan.Zero;
            SetState(Source == null ? MediaElementState.None : MediaElementState.Stopped);
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public partial class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b ? !b : throw new ArgumentException("Value should be of type bool", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b ? !b : throw new ArgumentException("Value should be of type bool", nameof(value));
    }
}
