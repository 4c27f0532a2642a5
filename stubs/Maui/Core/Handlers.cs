// Stand-in for Microsoft.Maui (Core) element/handler contracts and Microsoft.Maui.Handlers:
// the handler types the Windows handler files derive from (EntryHandler, EditorHandler, PickerHandler),
// PropertyMapper, and the window handler whose PlatformView is the WinUI window.
// Nothing is rendered: views get no handler; only a window gets one when the host creates it.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
    public partial interface IElement
    {
        IElementHandler Handler { get; set; }
    }

    public partial interface IView : IElement { }

    public partial interface IWindow : IElement
    {
        void Created();
        void Activated();
        void Destroying();
    }

    public partial interface IElementHandler
    {
        object PlatformView { get; }
        void SetVirtualView(IElement view);
        void DisconnectHandler();
    }

    public partial interface IViewHandler : IElementHandler { }

    public partial interface IPropertyMapper { }

    public partial interface IPropertyMapper<out TVirtualView, out TViewHandler> : IPropertyMapper { }

    /// <summary>A handler's property mapper: nothing is rendered here, so it maps nothing.</summary>
    public partial class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler>
    {
        public PropertyMapper(params IPropertyMapper[] chained) { }
    }

    public partial interface IMauiContext { }

    public partial class MauiContext : IMauiContext
    {
        public MauiContext(IServiceProvider services) => Services = services;
        public IServiceProvider Services { get; }
    }

    public partial interface IActivationState { }

    public partial class ActivationState : IActivationState
    {
        public ActivationState(IMauiContext context) => Context = context;
        public IMauiContext Context { get; }
    }

    public partial interface IApplication : IElement
    {
        IWindow CreateWindow(IActivationState activationState);
    }

    /// <summary>The platform's application object: holds the app's services and the MAUI application.</summary>
    public partial interface IPlatformApplication
    {
        static IPlatformApplication Current { get; set; }
        IServiceProvider Services { get; }
        IApplication Application { get; }
    }
}

namespace Microsoft.Maui.Handlers
{
    public abstract partial class ElementHandler : IElementHandler
    {
        protected ElementHandler(IPropertyMapper mapper) => _mapper = mapper;

        protected readonly IPropertyMapper _mapper;
        public object PlatformView { get; private set; }
        public IElement VirtualView { get; private set; }

        private protected abstract object CreatePlatformObject();
        private protected abstract void ConnectPlatform(object platformView);
        private protected abstract void DisconnectPlatform(object platformView);

        /// <summary>
        /// This stub does not set view.Handler to this handler, does not run the mapper and needs
        /// no MauiContext, so nothing set on the virtual view reaches the platform view. MAUI's
        /// handler does these. DisconnectHandler therefore clears view.Handler only when something
        /// else has pointed it at this handler.
        /// </summary>
        public virtual void SetVirtualView(IElement view)
        {
            VirtualView = view;
            if (PlatformView == null)
            {
                PlatformView = CreatePlatformObject();
                ConnectPlatform(PlatformView);
            }
        }

        public void DisconnectHandler()
        {
            if (PlatformView != null)
                DisconnectPlatform(PlatformView);
            PlatformView = null;
            var view = VirtualView;
            VirtualView = null;
            if (view != null && view.Handler == this)
                view.Handler = null;
        }
    }

    public abstract partial class ElementHandler<TVirtualView, TPlatformView> : ElementHandler
        where TPlatformView : class
    {
        protected ElementHandler(IPropertyMapper mapper) : base(mapper) { }

        protected abstract TPlatformView CreatePlatformElement();
        protected virtual void ConnectHandler(TPlatformView platformView) { }
        protected virtual void DisconnectHandler(TPlatformView platformView) { }

        private protected override object CreatePlatformObject() => CreatePlatformElement();
        private protected override void ConnectPlatform(object platformView) => ConnectHandler((TPlatformView)platformView);
        private protected override void DisconnectPlatform(object platformView) => DisconnectHandler((TPlatformView)platformView);
    }

    public abstract partial class ViewHandler
    {
        public static IPropertyMapper<IView, IViewHandler> ViewMapper = new PropertyMapper<IView, IViewHandler>();
    }

    public abstract partial class ViewHandler<TVirtualView, TPlatformView> : ElementHandler<TVirtualView, TPlatformView>, IViewHandler
        where TPlatformView : class
    {
        protected ViewHandler(IPropertyMapper mapper) : base(mapper) { }
    }

    public partial class EntryHandler : ViewHandler<Entry, Microsoft.UI.Xaml.Controls.TextBox>
    {
        public static IPropertyMapper<Entry, EntryHandler> Mapper = new PropertyMapper<Entry, EntryHandler>(ViewHandler.ViewMapper);
        public EntryHandler(IPropertyMapper mapper) : base(mapper ?? Mapper) { }

        protected override Microsoft.UI.Xaml.Controls.TextBox CreatePlatformElement() => new Microsoft.UI.Xaml.Controls.TextBox();
    }

    public partial class EditorHandler : ViewHandler<Editor, Microsoft.UI.Xaml.Controls.TextBox>
    {
        public static IPropertyMapper<Editor, EditorHandler> Mapper = new PropertyMapper<Editor, EditorHandler>(ViewHandler.ViewMapper);
        public EditorHandler(IPropertyMapper mapper) : base(mapper ?? Mapper) { }

        protected override Microsoft.UI.Xaml.Controls.TextBox CreatePlatformElement() => new Microsoft.UI.Xaml.Controls.TextBox();
    }

    public partial class PickerHandler : ViewHandler<Picker, Microsoft.UI.Xaml.Controls.ComboBox>
    {
        public static IPropertyMapper<Picker, PickerHandler> Mapper = new PropertyMapper<Picker, PickerHandler>(ViewHandler.ViewMapper);
        public PickerHandler(IPropertyMapper mapper) : base(mapper ?? Mapper) { }

        protected override Microsoft.UI.Xaml.Controls.ComboBox CreatePlatformElement() => new Microsoft.UI.Xaml.Controls.ComboBox();
    }

    /// <summary>The window's handler: its PlatformView is the WinUI window the host stands in for.</summary>
    public partial class WindowHandler : ElementHandler<Microsoft.Maui.Controls.Window, Microsoft.UI.Xaml.Window>
    {
        public static IPropertyMapper<Microsoft.Maui.Controls.Window, WindowHandler> Mapper = new PropertyMapper<Microsoft.Maui.Controls.Window, WindowHandler>();

        readonly Microsoft.UI.Xaml.Window _platformWindow;

        public WindowHandler() : base(Mapper) { }

        /// <summary>A handler for the native window the host made.</summary>
        public WindowHandler(Microsoft.UI.Xaml.Window platformWindow) : base(Mapper) => _platformWindow = platformWindow;

        protected override Microsoft.UI.Xaml.Window CreatePlatformElement() => _platformWindow ?? new Microsoft.UI.Xaml.Window();
    }
}

namespace Microsoft.Maui.Platform
{
    public static partial class ColorExtensions
    {
        public static global::Windows.UI.Color ToWindowsColor(this Microsoft.Maui.Graphics.Color color)
        {
            color.ToRgba(out byte r, out byte g, out byte b, out byte a);
            return new global::Windows.UI.Color { A = a, R = r, G = g, B = b };
        }
    }
}
