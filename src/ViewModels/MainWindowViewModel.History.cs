/*
 * Defines the chart series and axes that the history views bind to, and rebuilds history from
 * persisted logs merged with the current session. Every series starts with an empty
 * ObservableValue collection and fixed colours, with no fill and no animation. Each of the three
 * mode flags shows a chart only when its mode is selected and it has data. LoadFromHistory calls
 * LoadFromHistoryInternal twice: first on the supplied logs to get a list back, then on that list
 * merged with copies of ClimbLogs.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using ShowerManagerv3.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ShowerManagerv3.ViewModels;

public partial class MainWindowViewModel
{
    // History chart series
    public ObservableCollection<ISeries> ClimberSeries { get; } = new()
    {
        new LineSeries<ObservableValue>
        {
            // The two climber series differ only in name and colour; a null Fill draws lines with
            // no shaded area underneath.
            Name   = "Time on Wall",
            Values = new ObservableCollection<ObservableValue>(),
            Fill   = null,
            GeometryFill   = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            GeometryStroke = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            Stroke         = new SolidColorPaint(SKColor.Parse("#e8b84b")) { StrokeThickness = 2 },
            AnimationsSpeed = TimeSpan.Zero
        },
        new LineSeries<ObservableValue>
        {
            Name   = "Time Between",
            Values = new ObservableCollection<ObservableValue>(),
            Fill   = null,
            GeometryFill   = new SolidColorPaint(SKColor.Parse("#5b9bd5")),
            GeometryStroke = new SolidColorPaint(SKColor.Parse("#5b9bd5")),
            Stroke         = new SolidColorPaint(SKColor.Parse("#5b9bd5")) { StrokeThickness = 2 },
            AnimationsSpeed = TimeSpan.Zero
        }
    };

    public ObservableCollection<ISeries> SessionSeries { get; } = new()
    {
        new LineSeries<ObservableValue>
        {
            Name   = "Cycle Time",
            Values = new ObservableCollection<ObservableValue>(),
            Fill   = null,
            GeometryFill   = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            GeometryStroke = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            Stroke         = new SolidColorPaint(SKColor.Parse("#e8b84b")) { StrokeThickness = 2 },
            AnimationsSpeed = TimeSpan.Zero
        }
    };

    /// <summary>
    /// Same styling as ClimberSeries, but with separate series and value collections, so updating
    /// one chart leaves the other unchanged.
    /// </summary>
    public ObservableCollection<ISeries> TrendSeries { get; } = new()
    {
        new LineSeries<ObservableValue>
        {
            Name   = "Time on Wall",
            Values = new ObservableCollection<ObservableValue>(),
            Fill   = null,
            GeometryFill   = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            GeometryStroke = new SolidColorPaint(SKColor.Parse("#e8b84b")),
            Stroke         = new SolidColorPaint(SKColor.Parse("#e8b84b")) { StrokeThickness = 2 },
            AnimationsSpeed = TimeSpan.Zero
        },
        new LineSeries<ObservableValue>
        {
            Name   = "Time Between",
            Values = new ObservableCollection<ObservableValue>(),
            Fill   = null,
            GeometryFill   = new SolidColorPaint(SKColor.Parse("#5b9bd5")),
            GeometryStroke = new SolidColorPaint(SKColor.Parse("#5b9bd5")),
            Stroke         = new SolidColorPaint(SKColor.Parse("#5b9bd5")) { StrokeThickness = 2 },
            AnimationsSpeed = TimeSpan.Zero
        }
    };

    public Axis[] HistoryXAxes { get; } = new[]
    {
        new Axis
        {
            // Labels are whole numbers: 3.0 shows "3" and 2.6 rounds to "3". A null MinLimit lets
            // the start of the axis follow the data.
            Labeler             = val => val.ToString("F0"),
            LabelsPaint         = new SolidColorPaint(SKColor.Parse("#606060")),
            SeparatorsPaint     = new SolidColorPaint(SKColor.Parse("#242424")) { StrokeThickness = 1 },
            ZeroPaint           = null,
            Padding             = new LiveChartsCore.Drawing.Padding(0, 0, 0, 4),
            MinLimit            = null,
            ForceStepToMin      = false,
        }
    };

    public Axis[] HistoryYAxes { get; } = new[]
    {
        new Axis
        {
            // History and session Y axes are both titled Seconds, so values placed in these series
            // are shown as seconds.
            Name        = "Seconds",
            LabelsPaint = new SolidColorPaint(SKColor.Parse("#606060")),
            SeparatorsPaint = new SolidColorPaint(SKColor.Parse("#1e1e1e")) { StrokeThickness = 1 },
        }
    };

    public Axis[] SessionXAxes { get; } = new[]
    {
        new Axis
        {
            // Points are labelled as ordinals, so an x value of 4 shows as "#4".
            Labeler        = val => $"#{val:F0}",
            LabelsPaint    = new SolidColorPaint(SKColor.Parse("#606060")),
            SeparatorsPaint= new SolidColorPaint(SKColor.Parse("#242424")) { StrokeThickness = 1 },
            ZeroPaint      = null,
        }
    };

    public Axis[] SessionYAxes { get; } = new[]
    {
        new Axis
        {
            Name           = "Seconds",
            LabelsPaint    = new SolidColorPaint(SKColor.Parse("#606060")),
            SeparatorsPaint= new SolidColorPaint(SKColor.Parse("#1e1e1e")) { StrokeThickness = 1 },
        }
    };

    /// <summary>
    /// With empty history the climber and session flags are false whatever the mode; the trend flag
    /// depends instead on TrendFilteredClimbers having entries.
    /// </summary>
    public bool IsClimberMode => HistoryMode == HistoryMode.Climber && !HistoryIsEmpty;
    public bool IsSessionMode => HistoryMode == HistoryMode.Session && !HistoryIsEmpty;
    public bool IsTrendMode => HistoryMode == HistoryMode.Trend && TrendFilteredClimbers.Count > 0;

    /// <summary>
    /// Session items are copied into new ClimbLog objects with five fields set, so the merge never
    /// holds the view model's own items.
    /// </summary>
    public void LoadFromHistory(IEnumerable<ClimbLog>? logs = null)
    {
        // The first pass loads the supplied logs, which may be null, and returns the list merged
        // below.
        var logList = LoadFromHistoryInternal(logs);
        // Combine with session logs for all-time visibility
        var sessionLogs = ClimbLogs.Select(item => new ClimbLog {
            Date        = item.Date,
            ClimberName = item.ClimberName,
            TimeOnWall  = item.TimeOnWall,
            TimeBetween = item.TimeBetween,
            IsScaling   = item.IsScaling,
        });
        // Union identical entries to avoid double-counting
        var combined = logList
            .Concat(sessionLogs)
            .GroupBy(l => new { l.Date, l.ClimberName, l.TimeOnWall, l.TimeBetween })
            .Select(g => g.First())
            .OrderBy(l => l.Date);
        // Merged logs are grouped on Date, ClimberName, TimeOnWall and TimeBetween, and the first
        // of each group is kept, so a session log identical to a persisted one counts once.
        // Persisted logs come first in the concatenation, so they win ties; IsScaling is not part
        // of the key. Example: a persisted and a session log both for climber "7" with 30 and 60
        // seconds on the same Date become one entry. The result is sorted by Date before the
        // second load.
        LoadFromHistoryInternal(combined);
    }
}
