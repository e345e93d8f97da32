using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ShowerManagerv3
{
    public partial class App : Application
    {
        private static class ThemeResources
        {
            public static object[] CreateFirstSet()
            {
                return new object[]
                {
                    Paint("#32CD32"),
                    Paint("#101010"),
                    Brush(0xFF870000),
                    Brush(0xFF32CD32),
                    Brush(0xFF870000),
                    Brush(0xFF000000),
                    Brush(0xFF151515),
                    Brush(0xFFFFFFFF),
                    Brush(0xFF000000),
                    Brush(0xFFFFFFFF),
                    Brush(0xFFFFFF00),
                    Brush(0xFFFF8C00),
                    Brush(0xFFFF0000),
                    Gradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
                    Gradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
                };
            }

            public static object[] CreateSecondSet()
            {
                return new object[]
                {
                    Paint("#32CD32"),
                    Paint("#101010"),
                    Brush(0xFF870000),
                    Brush(0xFFAF0000),
                    Brush(0xFF00AF08),
                    Brush(0xFF303030),
                    Brush(0xFF151515),
                    Brush(0xFFFFFFFF),
                    Brush(0xFF000000),
                    Brush(0xFFFFFFFF),
                    Brush(0xFFFFFF00),
                    Brush(0xFFFF8C00),
                    Brush(0xFFFF0000),
                    Gradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
                    Gradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
                };
            }

            public static object[] CreateThirdSet()
            {
                return new object[]
                {
                    Paint("#101010"),
                    Paint("#606060"),
                    Brush(0xFFFFCD00),
                    Brush(0xFF0070CD),
                    Brush(0xFFCDC300),
                    Brush(0xFFCDCDCD),
                    Brush(0xFF9B9B9B),
                    Brush(0xFF000000),
                    Brush(0xFFFFFFFF),
                    Brush(0xFF000000),
                    Brush(0xFFFFFFFF),
                    Brush(0xFFFFFF00),
                    Brush(0xFF1E90FF),
                    Gradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
                };
            }

            private static SolidColorPaint Paint(string hex)
            {
                return new SolidColorPaint { Color = SKColor.Parse(hex) };
            }

            private static IBrush Brush(uint argb)
            {
                return new ImmutableSolidColorBrush(argb);
            }

            private static LinearGradientBrush Gradient(string firstStopKey, string middleStopKey, string lastStopKey)
            {
                var brush = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    SpreadMethod = GradientSpreadMethod.Reflect,
                    EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                };
                brush.GradientStops.Add(Stop(firstStopKey, 0));
                brush.GradientStops.Add(Stop(middleStopKey, 0.5));
                brush.GradientStops.Add(Stop(lastStopKey, 1));
                return brush;
            }

            private static GradientStop Stop(string colorKey, double offset)
            {
                var stop = new GradientStop();
                var application = Application.Current;
                if (application != null && application.TryFindResource(colorKey, out var value) && value is Color color)
                {
                    stop.Color = color;
                }
                stop.Offset = offset;
                return stop;
            }
        }
    }
}
