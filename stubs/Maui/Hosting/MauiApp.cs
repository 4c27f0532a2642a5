// Stand-in for Microsoft.Maui.Hosting / Microsoft.Maui.Controls.Hosting / Microsoft.Maui.LifecycleEvents:
// MauiApp and MauiAppBuilder on a real Microsoft.Extensions.DependencyInjection service collection and logging,
// UseMauiApp, fonts, handler registrations and Windows lifecycle events. Building the app makes its service
// provider the platform application's services (IPlatformApplication.Current), as the Windows host would.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Microsoft.Maui.Hosting
{
    public sealed partial class MauiApp : IDisposable, IAsyncDisposable
    {
        readonly ServiceProvider _services;

        internal MauiApp(ServiceProvider services) => _services = services;

        public IServiceProvider Services => _services;

        /// <summary>
        /// useDefaults is ignored. The builder always starts with just logging and the font,
        /// handler and lifecycle collections, while MAUI's builder adds its default services and
        /// configuration when useDefaults is true.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new MauiAppBuilder();

        public void Dispose() => _services.Dispose();
        public ValueTask DisposeAsync() => _services.DisposeAsync();
    }

    public sealed partial class MauiAppBuilder
    {
        internal MauiAppBuilder()
        {
            Services = new ServiceCollection();
            Services.AddLogging();
            Logging = new LoggingBuilder(Services);
            Services.AddSingleton<IFontCollection>(Fonts);
            Services.AddSingleton<IMauiHandlersCollection>(Handlers);
            Services.AddSingleton<Microsoft.Maui.LifecycleEvents.ILifecycleEventService>(Lifecycle);
        }

        public IServiceCollection Services { get; }
        public ILoggingBuilder Logging { get; }

        internal FontCollection Fonts { get; } = new FontCollection();
        internal MauiHandlersCollection Handlers { get; } = new MauiHandlersCollection();
        internal Microsoft.Maui.LifecycleEvents.LifecycleEventService Lifecycle { get; } = new Microsoft.Maui.LifecycleEvents.LifecycleEventService();

        public MauiApp Build()
        {
            var app = new MauiApp(Services.BuildServiceProvider());
            IPlatformApplication.Current = new PlatformApplication(app.Services);
            return app;
        }

        sealed class LoggingBuilder : ILoggingBuilder
        {
            public LoggingBuilder(IServiceCollection services) => Services = services;
            public IServiceCollection Services { get; }
        }
    }

    /// <summary>The host's application object: the app's services and, once made, the MAUI application.</summary>
    public partial class PlatformApplication : IPlatformApplication
    {
        public PlatformApplication(IServiceProvider services) => Services = services;

        public IServiceProvider Services { get; }
        public IApplication Application => Services.GetService<IApplication>();
    }

    public partial record FontDescriptor(string Filename, string Alias);

    public partial interface IFontCollection : IList<FontDescriptor> { }

    internal sealed class FontCollection : List<FontDescriptor>, IFontCollection { }

    public static partial class FontCollectionExtensions
    {
        public static IFontCollection AddFont(this IFontCollection fontCollection, string filename, string alias = null)
        {
            fontCollection.Add(new FontDescriptor(filename, alias ?? System.IO.Path.GetFileNameWithoutExtension(filename)));
            return fontCollection;
        }
    }

    /// <summary>Which handler type stands for which view type.</summary>
    public partial interface IMauiHandlersCollection : IDictionary<Type, Type> { }

    internal sealed class MauiHandlersCollection : Dictionary<Type, Type>, IMauiHandlersCollection { }

    public static partial class MauiHandlersCollectionExtensions
    {
        public static IMauiHandlersCollection AddHandler(this IMauiHandlersCollection handlersCollection, Type viewType, Type handlerType)
        {
            // In MAUI, IMauiHandlersCollection is a service collection. Here it is a dictionary,
            // so calling AddHandler for a view type that is already present replaces the earlier
            // handler type.
            handlersCollection[viewType] = handlerType;
            return handlersCollection;
        }

        public static IMauiHandlersCollection AddHandler<TType, TTypeRender>(this IMauiHandlersCollection handlersCollection)
            where TType : IElement
            where TTypeRender : IElementHandler
            => handlersCollection.AddHandler(typeof(TType), typeof(TTypeRender));
    }

    public static partial class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(builder.Fonts);
            return builder;
        }

        public static MauiAppBuilder ConfigureMauiHandlers(this MauiAppBuilder builder, Action<IMauiHandlersCollection> configureDelegate)
        {
            configureDelegate?.Invoke(builder.Handlers);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static partial class AppHostBuilderExtensions
    {
        /// <summary>Registers the application class: one instance, also as IApplication.</summary>
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            // Only these two registrations are made. MAUI's UseMauiApp also sets up the default
            // handlers and services for its controls.
            builder.Services.TryAddSingleton<TApp>();
            builder.Services.TryAddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            return builder;
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    using Microsoft.Maui.Hosting;

    public partial interface ILifecycleBuilder
    {
        void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate;
    }

    public partial interface ILifecycleEventService
    {
        IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate;
    }

    /// <summary>The lifecycle delegates the app registered, by event name.</summary>
    public partial class LifecycleEventService : ILifecycleEventService, ILifecycleBuilder
    {
        readonly Dictionary<string, List<Delegate>> _events = new();

        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
        {
            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out var list))
                    _events[eventName] = list = new List<Delegate>();
                list.Add(action);
            }
        }

        public IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate
        {
            lock (_events)
                return _events.TryGetValue(eventName, out var list) ? list.OfType<TDelegate>().ToList() : new List<TDelegate>();
        }
    }

    public static partial class LifecycleEventServiceExtensions
    {
        public static void InvokeEvents<TDelegate>(this ILifecycleEventService lifecycleService, string eventName, Action<TDelegate> action)
            where TDelegate : Delegate
        {
            foreach (var del in lifecycleService.GetEventDelegates<TDelegate>(eventName))
                action(del);
        }
    }

    public static partial class WindowsLifecycle
    {
        public delegate void OnWindowCreated(Microsoft.UI.Xaml.Window window);
    }

    public partial interface IWindowsLifecycleBuilder : ILifecycleBuilder { }

    sealed class WindowsLifecycleBuilder : IWindowsLifecycleBuilder
    {
        readonly ILifecycleBuilder _builder;

        public WindowsLifecycleBuilder(ILifecycleBuilder builder) => _builder = builder;

        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => _builder.AddEvent(eventName, action);
    }

    public static partial class WindowsLifecycleExtensions
    {
        public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configureDelegate)
        {
            configureDelegate?.Invoke(new WindowsLifecycleBuilder(builder));
            return builder;
        }

        public static IWindowsLifecycleBuilder OnWindowCreated(this IWindowsLifecycleBuilder lifecycle, WindowsLifecycle.OnWindowCreated del)
        {
            lifecycle.AddEvent(nameof(WindowsLifecycle.OnWindowCreated), del);
            return lifecycle;
        }
    }

    public static partial class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureLifecycleEvents(this MauiAppBuilder builder, Action<ILifecycleBuilder> configureDelegate)
        {
            configureDelegate?.Invoke(builder.Lifecycle);
            return builder;
        }
    }
}
