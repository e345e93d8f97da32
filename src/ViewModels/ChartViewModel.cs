using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ShowerManagerv3.ViewModels;

/// <summary>
/// Chart data, one ChartData a series, and the column series ChartTest draws from it.
/// </summary>
public class ChartViewModel : ViewModelBase
{
    public List<ChartData> Data { get; } = [];

    public ISeries[] Series =>
    [
        .. Data.Select(data => new ColumnSeries<int>
        {
            Name = data.Name,
            Values = data.Values,
            Fill = new SolidColorPaint(SKColor.Parse(data.Color))
        })
    ];
}
