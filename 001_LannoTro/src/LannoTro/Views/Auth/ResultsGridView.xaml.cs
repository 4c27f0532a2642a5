using CommunityToolkit.Maui.Core.Extensions;

using ObleVex.Core.Models;

using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class ResultsGridView : AppContentPage
{
    public ResultsGridView()
    {
        InitializeComponent();
        BindingContext = AppHost.Resolve<SearchResultsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is SearchResultsViewModel vm)
        {
            // ★ 모델/서비스가 준비된 뒤 1회만 로드
            if (!vm.HasLoaded)
                await vm.LoadResultsAsync();
        }
    }
}
