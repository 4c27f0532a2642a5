using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Messages;
using ObleVex.Core.Services;
using LannoTro.Services;
using LannoTro.Views;

namespace LannoTro;

/// <summary>
/// Represents the application instance.
/// Configures the main splash page, title bar, theme, and navigation chrome.
/// </summary>
public partial class App : Microsoft.Maui.Controls.Application
{
	/// <summary>
	/// Static, so it outlives any single App instance. The process-wide handlers below are
	/// registered once per process, and their lambdas keep the first instance's log context.
	/// </summary>
	private static bool _globalErrorHandlerInitialized = false;

	private readonly IServiceProvider _serviceProvider;
	private readonly IIdleService _idleService;
	private readonly ISessionService _sessionService;
	private readonly ILocalSettingsStore _settingsStore;
	private readonly IAuthSessionService _authSessionService;
	private readonly string _logContext;

	public App(
		IServiceProvider serviceProvider,
		IIdleService idleService,
		ISessionService sessionService,
		ILocalSettingsStore settingsStore,
		IAuthSessionService authSessionService)
	{
		// Must be assigned before ConfigureGlobalExceptionHandling, which logs with it straight
		// away.
		_logContext = GetType().Name;

		// 1. Configure Global Error Handling FIRST to catch XAML/Component init failures
		ConfigureGlobalExceptionHandling();

		Tracer.Log(LogLevel.Trace, LogCategory.Ui, _logContext, "Ctor START");

		_serviceProvider = serviceProvider;
		_sessionService = sessionService;
		_idleService = idleService;
		_settingsStore = settingsStore;
		_authSessionService = authSessionService;

		// Restore user's theme choice (light/dark) persisted from Settings.
		// An empty override means "follow system theme".
		var storedTheme = _settingsStore.Get<string>("ThemeOverride", string.Empty);
		// A missing or unparseable stored value falls back to the system theme instead of
		// throwing.
		if (!string.IsNullOrEmpty(storedTheme) &&
		    Enum.TryParse<Microsoft.Maui.ApplicationModel.AppTheme>(storedTheme, out var savedTheme))
		{
			UserAppTheme = savedTheme;
			Tracer.Log(LogLevel.Debug, LogCategory.Ui, _logContext, $"UserAppTheme forced to {savedTheme} (stored override)");
		}
		else
		{
			Tracer.Log(LogLevel.Debug, LogCategory.Ui, _logContext, "No theme override — following system theme");
		}
		// UserAppTheme is already set here, so the XAML resources load with the stored override in
		// effect.
		InitializeComponent();

		Tracer.Log(LogLevel.Debug, LogCategory.Ui, _logContext, "InitializeComponent completed");

		// Subscribe after DI construction to avoid circular dependency:
		// NavigationChromeService -> INavigationService -> IIdleService -> cycle
		_idleService.IdleTimeoutReached += OnIdleTimeout;

		// Reset idle timer whenever the software keyboard shows or hides, so the user
		// isn't locked out while stepping away to wait for an OTP SMS.
		KeyboardVisibilityTracker.HeightChanged += _ => _idleService.ResetTimer();

		Tracer.Log(LogLevel.Debug, LogCategory.Idle, _logContext, "IdleService timeout handler subscribed");

		Tracer.Log(LogLevel.Trace, LogCategory.Ui, _logContext, "Ctor END");
	}

	private void ConfigureGlobalExceptionHandling()
	{
		// Guard against duplicate registrations when App is recreated on Android configuration changes
		if (_globalErrorHandlerInitialized)
		{
			return;
		}

		_globalErrorHandlerInitialized = true;

		// This is the main route for PLATFORM-AGNOSTIC capture of errors
		Tracer.Log(LogLevel.Debug, LogCategory.Lifecycle, _logContext, "Configuring global exception handlers...");
		TaskScheduler.UnobservedTaskException += (sender, args) =>
		{
			// Mark as observed to prevent crash on unobserved task exceptions
			args.SetObserved();
			Tracer.Log(LogLevel.Warn, LogCategory.Lifecycle, _logContext, $"UnobservedTaskException: {args.Exception?.GetType().Name}: {args.Exception?.Message}");
		};

		AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
		{
			// ExceptionObject is typed as object, so non-Exception payloads are not logged. This
			// event only observes the crash and does not keep the process alive.
			if (args.ExceptionObject is Exception ex)
				Tracer.Log(LogLevel.Warn, LogCategory.Lifecycle, _logContext, $"UnhandledException: {ex.GetType().Name}: {ex.Message}");
		};

		Tracer.Log(LogLevel.Trace, LogCategory.Lifecycle, _logContext, "Global exception handlers active");
	}

	protected override void OnStart()
	{
		Tracer.Log(LogLevel.Trace, LogCategory.Idle, _logContext, "OnStart START");
		base.OnStart();

		// Initialize session. IdleService starts only after auth.
		_sessionService.Initialize();

		Tracer.Log(LogLevel.Debug, LogCategory.Idle, _logContext, $"Session ID: {_sessionService.UniqueId}");
		Tracer.Log(LogLevel.Trace, LogCategory.Idle, _logContext, "OnStart END");
	}

	protected override void OnResume()
	{
		Tracer.Log(LogLevel.Trace, LogCategory.Idle, _logContext, "OnResume - App awakening");
		base.OnResume();

		WeakReferenceMessenger.Default.Send(new AppResumedMessage(true));
	}

	protected override Microsoft.Maui.Controls.Window CreateWindow(Microsoft.Maui.IActivationState? activationState)
	{
		Tracer.Log(LogLevel.Trace, LogCategory.Idle, _logContext, "CreateWindow START");

		var splashPage = _serviceProvider.GetRequiredService<SplashPage>();

		var window = new Microsoft.Maui.Controls.Window
		{
			Page = splashPage
		};

		// Desktop platforms: show branded overlay title bar instead of native title bar
		if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Desktop)
		{
			window.TitleBar = new Microsoft.Maui.Controls.TitleBar
			{
				Title = "ObleVex®",
			};
			// Each call replaces the whole TitleBar rather than recolouring it, so the title set
			// above is rebuilt every time.
			ApplyTitleBarColors(window);

			// React to theme changes at runtime (user switches light/dark in settings)
			RequestedThemeChanged += (s, e) => ApplyTitleBarColors(window);
		}

		// Get the navigation chrome service for resize handling
		var navigationChromeService = _serviceProvider.GetRequiredService<INavigationChromeService>();

		// Handle window resize
		window.Created += (s, e) => navigationChromeService.UpdateSize(window.Width, window.Height);
		// Created reports the initial size and SizeChanged covers every later resize. Both are
		// needed to keep the chrome in sync.
		window.SizeChanged += (s, e) => navigationChromeService.UpdateSize(window.Width, window.Height);

		// Subscribe to window input events to detect user activity
		// Note: Content is NOT available during Created event, only after it's set
		window.Created += (s, e) =>
		{
			// The cast succeeds only where the platform view is a WinUI window. Elsewhere it
			// yields null, no pointer or key hooks are attached, and only keyboard height changes
			// reset the idle timer.
			var nativeWindow = window.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
			// Created fires once, so if Content is still null here these hooks are never attached.
			if (nativeWindow?.Content != null)
			{
				// User interaction with app - restart idle timer
				nativeWindow.Content.PointerMoved += (snd, args) => _idleService.ResetTimer();
				// Plain pointer movement counts as activity, so hovering keeps the session alive.
				nativeWindow.Content.PointerWheelChanged += (snd, args) => _idleService.ResetTimer();
				nativeWindow.Content.KeyDown += (snd, args) => _idleService.ResetTimer();
			}
		};

		Tracer.Log(LogLevel.Trace, LogCategory.Idle, _logContext, "CreateWindow END");
		return window;
	}

	private void OnIdleTimeout()
	{
		Tracer.Log(LogLevel.Info, LogCategory.Idle, _logContext, "Idle timeout reached — initiating security logout");
		_authSessionService.LogoutAsync(true);
	}

	/// <summary>
	/// Applies ObleVex® title bar colors matching the current app theme.
	/// On desktop, this creates the branded overlay title bar via code because
	/// dynamic color resources in XAML AppThemeBinding don't update .
	/// </summary>
	private void ApplyTitleBarColors(Microsoft.Maui.Controls.Window window)
	{
		// RequestedTheme returns UserAppTheme when an override is set, so the stored choice is
		// honoured here.
		var isDark = RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;

		window.TitleBar = new Microsoft.Maui.Controls.TitleBar
		{
			Title           = "ObleVex®",
			BackgroundColor = isDark ? (Microsoft.Maui.Graphics.Color)Resources["Surface1Dark"]
			                         : (Microsoft.Maui.Graphics.Color)Resources["Surface1Light"],
			ForegroundColor = isDark ? (Microsoft.Maui.Graphics.Color)Resources["TextPrimaryDark"]
			                         : (Microsoft.Maui.Graphics.Color)Resources["TextPrimaryLight"],
		};
	}
}
