using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Models;
using LannoTro.Controls;
using LannoTro.Resources;
using LannoTro.Resources.Icons;
using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// Page affichant les statistiques globales du coffre (tous bénéficiaires confondus).
/// </summary>
public partial class GlobalStatisticsView : AppContentPage
{
    private readonly IBeneficiaryRepository? _repository;

    public GlobalStatisticsView(IBeneficiaryRepository? repository = null)
        : base()
    {
        _repository = repository;
        InitializeComponent();

        DataPointerTracking.MetricTapped += OnMetricTapped;

        Loaded += async (s, e) =>
        {
            LoadStatistics();
            await System.Threading.Tasks.Task.Delay(250);
            SelectDocuments();
        };
    }

    private void SelectDocuments()
    {
        if (BindingContext is GlobalStatisticsViewModel vm)
        {
            vm.SelectDocumentsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Charge les statistiques et met à jour l'interface utilisateur.
    /// </summary>
    private void LoadStatistics()
    {
        if (BindingContext is GlobalStatisticsViewModel vm)
        {
            vm.LoadStatistics();
            vm.ShowCompactPills = this.Width < 450;
        }
    }

    /// <summary>
    /// Gère les changements de taille de la page pour s'adapter aux écrans mobiles.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (BindingContext is GlobalStatisticsViewModel vm)
        {
            // Responsive Layout: swap pills to 3x1 column strips on narrow phone screens
            vm.ShowCompactPills = width < 450;

            // Clear cached size requests so LayoutConstraints like NoWrap are correctly re-computed on orientation swap
            if (conflictsHeader != null) { conflictsHeader.InvalidateMeasure(); }
            if (conflictsEmptyLabel != null) { conflictsEmptyLabel.InvalidateMeasure(); }
            if (conflictsList != null) { conflictsList.InvalidateMeasure(); }
        }
    }

    /// <summary>
    /// Gère la sélection/désélection des compteurs de la ligne de résumé (Documents / Autres).
    /// </summary>
    private void OnMetricTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not string key || BindingContext is not GlobalStatisticsViewModel vm)
        {
            return;
        }

        if (key == "Documents")
        {
            vm.SelectDocumentsCommand.Execute(null);
        }
        else if (key == "Autres")
        {
            vm.SelectOthersCommand.Execute(null);
        }
    }

    private void OnWidthChanged(object? sender, EventArgs e)
    {
        LoadStatistics();
    }
}
