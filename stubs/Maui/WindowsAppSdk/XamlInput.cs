// Stand-in for WinUI 3 (Windows App SDK): Microsoft.UI.Xaml.Input pointer and key event arguments and handlers,
// and Windows.System.VirtualKey (the keys the code tests for).
using Windows.System;

namespace Microsoft.UI.Xaml.Input
{
    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

    public partial class PointerRoutedEventArgs : EventArgs { }

    public partial class KeyRoutedEventArgs : EventArgs
    {
        public VirtualKey Key { get; }

        public bool Handled { get; set; }
    }
}

namespace Windows.System
{
    public enum VirtualKey
    {
        Enter = 13
    }
}
