/*
 * Handles an after-render event by asking the word cloud graphics view to redraw.
 */
using System;
using Microsoft.Maui.Controls;
using LannoTro.Controls;

namespace LannoTro.Views;

public partial class TagStatisticsView : AppContentPage
{
    private void OnAfterRender(object sender, EventArgs e)
    {
        WordCloudGraphicsView.Invalidate();
    }
}
