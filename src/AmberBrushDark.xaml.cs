/*
 * Builds the resource values for a dark amber theme on demand: each public factory returns a new
 * brush or chart paint every time it is called. Solid brushes come from fixed packed color values,
 * while the gradient factories read three color resources from the supplied resource host, so that
 * host must define those keys before they are invoked. Each gradient factory passes its keys to
 * CreateDiagonalGradient, which asks CreateStop for its three stops in order, and a missing key
 * aborts the whole brush with an exception. Nothing is cached or shared between calls.
 */
namespace ShowerManagerv3
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Immutable;
    using global::Avalonia.Styling;
    using global::System.Collections.Generic;
    using global::LiveChartsCore.SkiaSharpView.Painting;
    using global::SkiaSharp;

    public partial class App : global::Avalonia.Application
    {
        /// <summary>
        /// Nested inside App so the factories stay private to the application class; every member
        /// is static and holds no state.
        /// </summary>
        private static class AmberDarkResources
        {
            /// <summary>
            /// Resolves one color resource and wraps it at the given offset. It throws
            /// KeyNotFoundException when the host is null or lacks the key, while unboxing a value
            /// that is not a Color throws InvalidCastException instead.
            /// </summary>
            private static GradientStop CreateStop(IResourceHost resources, string colorKey, double offset)
            {
                // The theme variant is taken from the host when it supports themes, so the lookup
                // sees the variant currently in effect; a null host yields a null variant here and
                // is rejected on the next line.
                ThemeVariant theme = (resources as IThemeVariantHost)?.ActualThemeVariant;
                // The null check comes first, so TryGetResource is never called on a null host.
                if (resources == null || !resources.TryGetResource(colorKey, theme, out object value))
                {
                    throw new KeyNotFoundException("Static resource '" + colorKey + "' not found.");
                }
                return new GradientStop { Color = (Color)value, Offset = offset };
            }

            /// <summary>
            /// Produces a three-stop brush running from the top-left corner (0,0) to the
            /// bottom-right corner (1,1) of the painted area, measured relative to its bounds, with
            /// stops at offsets 0, 0.5 and 1. Reflect makes the pattern mirror rather than clamp
            /// beyond the ends of the gradient line.
            /// </summary>
            private static LinearGradientBrush CreateDiagonalGradient(IResourceHost resources, string startKey, string middleKey, string endKey)
            {
                var brush = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    SpreadMethod = GradientSpreadMethod.Reflect,
                    EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
                };
                // Stops are resolved in start, middle, end order, so a missing start key throws
                // before the other two keys are read.
                brush.GradientStops.Add(CreateStop(resources, startKey, 0));
                brush.GradientStops.Add(CreateStop(resources, middleKey, 0.5));
                brush.GradientStops.Add(CreateStop(resources, endKey, 1));
                return brush;
            }

            /// <summary>
            /// Puts the same key at both ends and the other key in the middle, giving a symmetric
            /// brush: at offsets 0.25 and 0.75 the color is the same even blend of the two
            /// resources.
            /// </summary>
            public static object MirroredGradient1(IResourceHost resources)
            {
                return CreateDiagonalGradient(resources, "ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2");
            }

            /// <summary>
            /// The unsigned argument is a packed 32-bit ARGB value, and each call allocates a new
            /// immutable brush.
            /// </summary>
            public static object RedBrush1()
            {
                return new ImmutableSolidColorBrush(4294901760U);
            }

            public static object BlueBrush1()
            {
                return new ImmutableSolidColorBrush(4278190335U);
            }

            public static object WhiteBrush1()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object DarkGrayBrush1()
            {
                return new ImmutableSolidColorBrush(4281348144U);
            }

            public static object NearBlackBrush1()
            {
                return new ImmutableSolidColorBrush(4279571733U);
            }

            public static object WhiteBrush2()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object RedBrush2()
            {
                return new ImmutableSolidColorBrush(4294901760U);
            }

            public static object WhiteBrush3()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object BlueBrush2()
            {
                return new ImmutableSolidColorBrush(4278190335U);
            }

            /// <summary>
            /// Runs through stops 1, 2 and 3 in order; ReverseGradient uses the same keys from 3
            /// back to 1.
            /// </summary>
            public static object ForwardGradient1(IResourceHost resources)
            {
                return CreateDiagonalGradient(resources, "ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3");
            }

            public static object ReverseGradient(IResourceHost resources)
            {
                return CreateDiagonalGradient(resources, "ThemeGradientStop3", "ThemeGradientStop2", "ThemeGradientStop1");
            }

            public static object WhiteBrush4()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object OrangeBrush()
            {
                return new ImmutableSolidColorBrush(4294944000U);
            }

            public static object LimeBrush()
            {
                return new ImmutableSolidColorBrush(4278255360U);
            }

            public static object DarkGrayBrush2()
            {
                return new ImmutableSolidColorBrush(4281348144U);
            }

            public static object NearBlackBrush2()
            {
                return new ImmutableSolidColorBrush(4279571733U);
            }

            public static object BlackBrush1()
            {
                return new ImmutableSolidColorBrush(4278190080U);
            }

            public static object BlackBrush2()
            {
                return new ImmutableSolidColorBrush(4278190080U);
            }

            public static object WhiteBrush5()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object WhiteBrush6()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object DarkOrangeBrush()
            {
                return new ImmutableSolidColorBrush(4294937600U);
            }

            public static object BlackBrush3()
            {
                return new ImmutableSolidColorBrush(4278190080U);
            }

            /// <summary>
            /// Builds a brush with the same keys and order as ForwardGradient1, but each call
            /// returns a separate instance.
            /// </summary>
            public static object ForwardGradient2(IResourceHost resources)
            {
                return CreateDiagonalGradient(resources, "ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3");
            }

            /// <summary>
            /// Uses the same key layout as MirroredGradient1, with the second stop key at both
            /// ends.
            /// </summary>
            public static object MirroredGradient2(IResourceHost resources)
            {
                return CreateDiagonalGradient(resources, "ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2");
            }

            /// <summary>
            /// Returns a LiveCharts paint rather than an Avalonia brush, for chart drawing;
            /// SkiaSharp parses the hex string into a color on every call.
            /// </summary>
            public static object ChartLimeGreenPaint()
            {
                return new SolidColorPaint() {
                    Color = SKColor.Parse("#32CD32")};
            }

            public static object ChartDarkPaint()
            {
                return new SolidColorPaint() {
                    Color = SKColor.Parse("#101010")};
            }

            public static object RedBrush3()
            {
                return new ImmutableSolidColorBrush(4294901760U);
            }

            public static object WhiteBrush7()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object DarkRedBrush()
            {
                return new ImmutableSolidColorBrush(4287299584U);
            }

            public static object DarkGrayBrush3()
            {
                return new ImmutableSolidColorBrush(4281348144U);
            }

            public static object NearBlackBrush3()
            {
                return new ImmutableSolidColorBrush(4279571733U);
            }

            public static object WhiteBrush8()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object BlackBrush4()
            {
                return new ImmutableSolidColorBrush(4278190080U);
            }

            public static object WhiteBrush9()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object WhiteBrush10()
            {
                return new ImmutableSolidColorBrush(4294967295U);
            }

            public static object IndianRedBrush()
            {
                return new ImmutableSolidColorBrush(4291648604U);
            }

            /// <summary>
            /// Like every solid brush here, it takes no resource host, so it never throws a lookup
            /// error.
            /// </summary>
            public static object RedBrush4()
            {
                return new ImmutableSolidColorBrush(4294901760U);
            }
        }
    }
}
