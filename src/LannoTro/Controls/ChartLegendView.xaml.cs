/*
 * Exposes a collection of donut chart items as a bindable property, so the host page can set or
 * bind the items this view displays.
 */
using ObleVex.Core.Models;

namespace LannoTro.Controls;

public partial class ChartLegendView : ContentView
{
    /// <summary>
    /// No default value is given, so ItemsSource reads null until a caller or binding sets it.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<IDonutChartItem>), typeof(ChartLegendView));

    public IEnumerable<IDonutChartItem>? ItemsSource
    {
        get => (IEnumerable<IDonutChartItem>?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public ChartLegendView()
    {
        InitializeComponent();
    }
}
