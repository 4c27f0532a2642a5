/*
 * Describes one donut chart slice; implementers are non-residual unless they override IsResidual.
 */
namespace ObleVex.Core.Models;

public interface IDonutChartItem
{
    long AbsoluteValue { get; }
    decimal PercentageValue { get; set; }
    long TotalWeight { get; }
    string ColorHex { get; set; }
    string DisplayLabel { get; }
    string ValueDisplay { get; }
    bool IsResidual => false;
}
