/*
 * Supplies the application's theme brushes and chart paints through static builder methods, each
 * taking an IServiceProvider and returning the finished object typed as object. Most results are
 * Avalonia brushes of two kinds: diagonal three-stop LinearGradientBrush values whose colors are
 * looked up as static resources through the provider, and ImmutableSolidColorBrush values built
 * from packed 32-bit color numbers. Two methods instead return LiveChartsCore SolidColorPaint
 * objects parsed from hex strings for SkiaSharp chart drawing. No method keeps state between
 * calls, so they can run in any order, and every call creates a new instance.
 */
using System;
using Avalonia;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ShowerManagerv3;

public partial class App : Application
{
    private partial class XamlClosure_1
    {
        /// <summary>
        /// Builds a diagonal gradient running from the first theme stop through the second to the
        /// third. The provider must resolve all three keys, because the lookups happen while this
        /// method runs.
        /// </summary>
        public static object Build_245(IServiceProvider serviceProvider)
        {
            // Relative points run the gradient line from the top-left corner to the bottom-right
            // corner of whatever the brush paints, so in a square target the center and the
            // top-right and bottom-left corners all fall at offset 0.5. Reflect mirrors the ramp
            // for any area past those ends instead of clamping or repeating it.
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            // Each stop color is resolved once through StaticResourceExtension, so later changes
            // to that resource do not reach this brush. The cast to Color needs the resource to be
            // a Color value; any other type, or null, makes it throw.
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            // The middle stop at 0.5 places stop 2's pure color on the line through the center
            // that is perpendicular to the gradient line.
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            // Stops are added in ascending offset order, 0.0, 0.5 and 1.0, and together cover the
            // whole gradient line.
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop3").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// Uses the same diagonal geometry as Build_245 with a mirrored color layout: stop 2 at
        /// both ends and stop 1 in the middle, so opposite corners match and stop 1 peaks along the
        /// center line.
        /// </summary>
        public static object Build_246(IServiceProvider serviceProvider)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            // Because the same key sits at offsets 0.0 and 1.0, the ramp is symmetric about 0.5:
            // points at offsets 0.25 and 0.75 get the same blend of stop 2 and stop 1.
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// Returns a solid brush from one packed 32-bit color number. ImmutableSolidColorBrush
        /// cannot change after construction, so one control cannot alter the color another control
        /// sees.
        /// </summary>
        public static object Build_248(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294944000u);
        }

        /// <summary>
        /// The color is a literal, not a resource lookup, so it does not follow the theme gradient
        /// stop resources.
        /// </summary>
        public static object Build_249(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4291677645u);
        }

        /// <summary>
        /// Passes the same packed value as Build_248, and Build_257 does too, yet each builds its
        /// own instance: equal in color, separate objects.
        /// </summary>
        public static object Build_250(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294944000u);
        }

        public static object Build_251(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4281348144u);
        }

        public static object Build_252(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4279571733u);
        }

        /// <summary>
        /// Build_253, Build_254 and Build_269 share one packed value.
        /// </summary>
        public static object Build_253(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278190080u);
        }

        public static object Build_254(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278190080u);
        }

        /// <summary>
        /// Build_255 and Build_256 share a packed value that recurs in Build_264, Build_267,
        /// Build_268, Build_278 and Build_279.
        /// </summary>
        public static object Build_255(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        public static object Build_256(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        public static object Build_257(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294944000u);
        }

        /// <summary>
        /// This packed value appears in no other builder here.
        /// </summary>
        public static object Build_258(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4288368640u);
        }

        /// <summary>
        /// Repeats the Build_245 construction exactly: the same diagonal, the same Reflect spread
        /// and the same three keys at 0.0, 0.5 and 1.0.
        /// </summary>
        public static object Build_259(IServiceProvider serviceProvider)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop3").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// Repeats the Build_246 layout, with stop 2, stop 1 and stop 2 at 0.0, 0.5 and 1.0.
        /// </summary>
        public static object Build_260(IServiceProvider serviceProvider)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// Build_262 and Build_272 pass the same packed value, as do Build_263 and Build_271.
        /// </summary>
        public static object Build_262(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278219554u);
        }

        public static object Build_263(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4286728960u);
        }

        public static object Build_264(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        /// <summary>
        /// Build_265 and Build_266 repeat the packed values of Build_251 and Build_252, in the same
        /// order.
        /// </summary>
        public static object Build_265(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4281348144u);
        }

        public static object Build_266(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4279571733u);
        }

        public static object Build_267(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        public static object Build_268(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        public static object Build_269(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278190080u);
        }

        /// <summary>
        /// This packed value is used only by Build_270.
        /// </summary>
        public static object Build_270(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4283114752u);
        }

        public static object Build_271(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4286728960u);
        }

        public static object Build_272(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278219554u);
        }

        /// <summary>
        /// A third copy of the Build_245 gradient. Each copy resolves its stops separately, so each
        /// brush shows the resources as they stood when it was built.
        /// </summary>
        public static object Build_273(IServiceProvider serviceProvider)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop3").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// A third copy of the Build_246 layout, with stop 2 at both ends and stop 1 at 0.5.
        /// </summary>
        public static object Build_274(IServiceProvider serviceProvider)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 0.0
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop1").ProvideValue(serviceProvider),
                Offset = 0.5
            });
            brush.GradientStops.Add(new GradientStop
            {
                Color = (Color)new StaticResourceExtension("ThemeGradientStop2").ProvideValue(serviceProvider),
                Offset = 1.0
            });
            return brush;
        }

        /// <summary>
        /// Returns a LiveChartsCore paint, not an Avalonia brush, for chart drawing through
        /// SkiaSharp. SKColor.Parse reads the six-digit hex string as red, green and blue with full
        /// opacity, and a malformed string makes it throw.
        /// </summary>
        public static object Build_276(IServiceProvider serviceProvider)
        {
            return new SolidColorPaint { Color = SKColor.Parse("#101010") };
        }

        /// <summary>
        /// Same paint type as Build_276 with a lighter value. Both strings repeat one digit pair
        /// three times, so both are grays: 0x10 is 16 and 0x60 is 96 per channel.
        /// </summary>
        public static object Build_277(IServiceProvider serviceProvider)
        {
            return new SolidColorPaint { Color = SKColor.Parse("#606060") };
        }

        /// <summary>
        /// Build_278 and Build_279 reuse the packed value first seen in Build_255.
        /// </summary>
        public static object Build_278(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        public static object Build_279(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4294967295u);
        }

        /// <summary>
        /// This packed value is used only by Build_280.
        /// </summary>
        public static object Build_280(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4278239231u);
        }

        /// <summary>
        /// Reuses the packed value of Build_249.
        /// </summary>
        public static object Build_281(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4291677645u);
        }

        /// <summary>
        /// The last builder; its packed value appears nowhere else in this set.
        /// </summary>
        public static object Build_282(IServiceProvider serviceProvider)
        {
            return new ImmutableSolidColorBrush(4288387995u);
        }
    }
}
