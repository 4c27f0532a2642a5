using Microsoft.Maui;
using Microsoft.Maui.Controls;

using System;

using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class LevelInfoView : AppContentPage
{
	private const double MaxPanelWidth = 460;
	private const double ReferencePanelWidth = 280;
	private const double MinScale = 0.35;
	private const double BaseRowSpacing = 7;
	private static readonly Thickness BasePanelPadding = new(16, 22, 16, 18);
	
	private readonly LevelInfoViewModel _viewModel;
	
	public LevelInfoView(LevelInfoViewModel viewModel)
		: base(true)
	{
		InitializeComponent();

		_viewModel = viewModel;
		BindingContext = viewModel;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// Local data comes first so the panel fills at once. Layout is measured again only when
		// the server refresh returns true.
		_viewModel.Refresh();

		UpdateLayoutSize();

		if (await _viewModel.RefreshFromServerAsync())
		{
			UpdateLayoutSize();
		}
	}

	protected override void OnDisappearing()
	{
		// Cancelled before base so an in-flight refresh stops once the page is hidden.
		_viewModel.CancelServerRefresh();

		base.OnDisappearing();
	}

	private void OnViewportSizeChanged(object sender, EventArgs e)
	{
		UpdateLayoutSize();
	}

	/// <summary>
	/// Scales the level panel to the available viewport size to prevent clipping on small screens.
	/// </summary>
	private void UpdateLayoutSize()
	{
		var availableWidth = RootArea.Width - RootArea.Padding.HorizontalThickness;
		var availableHeight = RootArea.Height - RootArea.Padding.VerticalThickness;

		// Sizes are not positive before the first layout pass, so nothing is scaled until a size
		// change calls back.
		if (availableWidth <= 0 || availableHeight <= 0)
		{
			return;
		}

		// step 1: give the panel its target width first so wrapping is resolved
		LevelPanel.WidthRequest = Math.Min(availableWidth, MaxPanelWidth);
		
		// reset scale before measuring so the panel is at full size
		ApplyScale(1);
		
		// Measured at scale 1 with unbounded height to get the panel's natural height.
		var fullSize = LevelPanel.Measure(LevelPanel.WidthRequest, double.PositiveInfinity);
		if (fullSize.Height <= 0)
		{
			return;
		}

		// step 2: scale to the tighter of two fit ratios --
		// the height that fits inside the viewport and the width
		// relative to the reference panel width
		var scaleHeight = Math.Min(1, availableHeight / fullSize.Height);
		
		// never go above 1, then never go below the minimum
		var factor = Math.Min(1, Math.Min(scaleHeight, availableWidth / ReferencePanelWidth));
		// Example: 200×100 available with a natural height of 600 gives a height ratio of 0.167
		// and a width ratio of 200/280 = 0.714. The factor is 0.167, clamped up to 0.35.
		var finalScale = Math.Max(factor, MinScale);
		
		ApplyScale(finalScale);
	}

	/// <summary>
	/// Applies the scale factor to the panel padding, the row spacing and each level bar.
	/// </summary>
	private void ApplyScale(double scale)
	{
		LevelPanel.Padding = new Thickness(BasePanelPadding.Left * scale, BasePanelPadding.Top * scale,
			BasePanelPadding.Right * scale, BasePanelPadding.Bottom * scale);
		LevelRows.Spacing = BaseRowSpacing * scale;

		// Only LevelBarView children are scaled; any other children keep their size.
		foreach (var bar in LevelRows.Children.OfType<LevelBarView>())
		{
			bar.UiScale = scale;
		}
	}

	private async void OnBackTapped(object sender, TappedEventArgs e)
	{
		// ".." pops one page. Without a Shell the tap does nothing.
		if (Shell.Current is null)
		{
			return;
		}

		await Shell.Current.GoToAsync("..");
	}
}
