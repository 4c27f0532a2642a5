/*
 * Defines a content view whose layout comes entirely from its XAML markup.
 */
namespace LannoTro.Controls;

public partial class AlertItemSkeleton : ContentView
{
    public AlertItemSkeleton()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
