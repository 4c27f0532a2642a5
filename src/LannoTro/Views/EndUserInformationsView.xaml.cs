/*
 * Shows a page with a terms checkbox and colours its continue button by whether the view model
 * reports the terms as accepted. It listens to view model property changes only while the page is
 * visible. On each appearance it also scrolls to the top and focuses the checkbox. Colours come
 * from application resources, picked by the current light or dark theme.
 */
#nullable disable
using System;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace LannoTro.Views;

public partial class EndUserInformationsView : Controls.AppContentPage
{
	private readonly LannoTro.ViewModels.EndUserInformationsViewModel _viewModel;

	public EndUserInformationsView ( LannoTro.ViewModels.EndUserInformationsViewModel viewModel ) : base ( false , null )
	{
		InitializeComponent ( );
		_viewModel = viewModel;
		BindingContext = viewModel;
		// Starts in the not-accepted colours, since no change notification has arrived yet.
		UpdateContinueButtonColors ( false );
	}

	protected override void OnAppearing ( )
	{
		base.OnAppearing ( );
		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		// The scroll task is discarded, so appearing does not wait for it.
		_ = MainScrollView.ScrollToAsync ( 0d , 0d , false );
		FocusTermsCheckBox ( );
	}

	protected override void OnDisappearing ( )
	{
		base.OnDisappearing ( );
		_viewModel.PropertyChanged -= OnViewModelPropertyChanged;
	}

	private void FocusTermsCheckBox ( )
	{
		if ( TermsCheckBox.Handler != null )
		{
			TermsCheckBox.Focus ( );
			return;
		}
		// Before the native control exists, focus waits for the handler to attach.
		TermsCheckBox.HandlerChanged += OnTermsCheckBoxHandlerChanged;
	}

	private void OnTermsCheckBoxHandlerChanged ( object sender , EventArgs e )
	{
		// Unsubscribing first makes the deferred focus run once.
		TermsCheckBox.HandlerChanged -= OnTermsCheckBoxHandlerChanged;
		TermsCheckBox.Focus ( );
	}

	private void OnTermsLabelTapped ( object sender , EventArgs e )
	{
		// Tapping the label toggles the checkbox, the same as tapping the box itself.
		TermsCheckBox.IsChecked = !TermsCheckBox.IsChecked;
	}

	private void OnViewModelPropertyChanged ( object sender , PropertyChangedEventArgs e )
	{
		// Only this property name triggers recolouring, so it must match the view model's property
		// exactly.
		if ( e.PropertyName == "TermsAccepted" )
		{
			UpdateContinueButtonColors ( _viewModel.TermsAccepted );
		}
	}

	private void UpdateContinueButtonColors ( bool isValid )
	{
		ContinueButton.BackgroundColor = isValid ? Token ( "AccentLight" , "AccentDark" ) : Token ( "Surface2Light" , "Surface2Dark" );
		ContinueButton.TextColor = isValid ? Token ( "OnAccentLight" , "OnAccentDark" ) : Token ( "TextMutedLight" , "TextMutedDark" );
	}

	private static Color Token ( string lightKey , string darkKey )
	{
		var app = Microsoft.Maui.Controls.Application.Current;
		// If there is no current application, the light key is chosen.
		bool isDark = app != null && app.RequestedTheme == AppTheme.Dark;
		return ( Color ) Microsoft.Maui.Controls.Application.Current.Resources [ isDark ? darkKey : lightKey ];
	}
}
