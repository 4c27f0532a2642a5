using LannoTro.Controls;
using LannoTro.ViewModels;
namespace LannoTro.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TrendsStatisticsView : AppContentPage
{
}
