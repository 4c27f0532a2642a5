using System.Diagnostics;
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// 消費量分析ビュー
/// </summary>
public partial class ConsumptionView : AppContentPage
{
    /// <summary>
    /// 消費量分析の ViewModel
    /// </summary>
    private readonly ConsumptionViewModel _viewModel;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="viewModel">消費量分析の ViewModel</param>
    public ConsumptionView(ConsumptionViewModel viewModel) : base(true, "Consumption")
    {
        Debug.WriteLine("[ConsumptionView] コンストラクタ開始");
        this.BindingContext = _viewModel = viewModel;
        // This must run before StorageCard is touched, because it creates the named XAML elements.
        InitializeComponent();
        // カードにストレージ情報 VM をバインド
        StorageCard.BindingContext = _viewModel.StorageCard;
        Debug.WriteLine("[ConsumptionView] コンストラクタ完了");
    }

    /// <summary>
    /// 表示時の処理
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance and is not awaited, so the page is shown without waiting for
        // initialization.
        _viewModel.InitializeAsync();
    }
}
