/*
 * Starts the Avalonia app by loading its XAML and installing a UI-thread handler that writes
 * unhandled exceptions to a log file instead of letting them end the process. On a classic desktop
 * lifetime, it builds the main view model, starts its plugin loading and sets it as the data
 * context of the main window. A nested static helper makes theme brushes: gradients whose colors
 * come from resource lookups on a given host, solid brushes from fixed ARGB values, and chart
 * paints from hex strings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using LiveChartsCore.SkiaSharpView.Painting;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;
using SkiaSharp;

namespace ShowerManagerv3;

public partial class App : Application
{
    public override void Initialize()
    {
        // Parses the XAML paired with this App, so the resources and styles declared there exist
        // before startup completes.
        AvaloniaXamlLoader.Load(this);

    }
    public override void OnFrameworkInitializationCompleted()
    {
        // Subscribed before anything else so that exceptions thrown on the UI thread during the
        // rest of startup are caught too. The path is relative, so the log lands in the process
        // working directory.
        Dispatcher.UIThread.UnhandledException += (sender, args) =>
        {
            // Логируем в файл и не даём уронить приложение
            System.IO.File.AppendAllText("crash.log", args.Exception.ToString());
            // Marking the exception handled stops the dispatcher from rethrowing it, so the
            // application keeps running after the error.
            args.Handled = true;
        };

        // Under any other lifetime no view model or window is created here, and only the base
        // initialization runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // 1. Создаем ViewModel
            var vm = new MainWindowViewModel();

            // 2. Запускаем загрузку плагинов
            vm.LoadPluginsAsync();

            // 3. Теперь создаем окно
            var mainWindow = new MainWindow
            {
                DataContext = vm
            };

            desktop.MainWindow = mainWindow;

            // 4. Окно останется видимым, потому что "desktop.MainWindow = mainWindow"
            // теперь установлено синхронно!
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static class ThemeResources
    {
        /// <summary>
        /// The gradient runs from the top-left to the bottom-right of the target's bounds, and
        /// Reflect mirrors the pattern beyond them. The three keys become stops at 0, 0.5 and 1, so
        /// the middle key sits at the center.
        /// </summary>
        private static LinearGradientBrush CreateGradient(IResourceHost host, string startKey, string middleKey, string endKey)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                SpreadMethod = GradientSpreadMethod.Reflect,
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
            };
            brush.GradientStops.Add(new GradientStop(GetColor(host, startKey), 0));
            brush.GradientStops.Add(new GradientStop(GetColor(host, middleKey), 0.5));
            brush.GradientStops.Add(new GradientStop(GetColor(host, endKey), 1));
            return brush;
        }

        private static Color GetColor(IResourceHost host, string key)
        {
            // A missing key or a resource of another type gives default(Color), which is fully
            // transparent, rather than an exception.
            return host.FindResource(key) is Color color ? color : default;
        }

        private static ImmutableSolidColorBrush CreateBrush(uint argb)
        {
            // The uint is read as ARGB, with alpha in the top byte. An immutable brush can be
            // shared between controls.
            return new ImmutableSolidColorBrush(argb);
        }

        private static SolidColorPaint CreatePaint(string hex)
        {
            // SKColor.Parse throws on a malformed string, and a six-digit hex string gets full
            // opacity.
            return new SolidColorPaint
            {
                Color = SKColor.Parse(hex)
            };
        }

        /// <summary>
        /// The Orange, Gray and Blue gradients all read the same three keys, so what they show
        /// depends only on the values the host resolves at call time. Each call builds a new brush.
        /// </summary>
        public static object OrangeGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3");
        /// <summary>
        /// The mirrored variant puts stop 2 at both ends and stop 1 in the middle, giving a pattern
        /// that is symmetric about the center.
        /// </summary>
        public static object OrangeMirroredGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2");
        /// <summary>
        /// Each call returns a new brush typed as object.
        /// </summary>
        public static object OrangeBrush1() => CreateBrush(0xFFFFA500u);
        public static object OrangeBrush2() => CreateBrush(0xFF000000u);
        public static object OrangeBrush3() => CreateBrush(0xFFFFFFFFu);
        public static object OrangeBrush4() => CreateBrush(0xFF303030u);
        public static object OrangeBrush5() => CreateBrush(0xFF151515u);
        public static object OrangeBrush6() => CreateBrush(0xFFFFFFFFu);
        public static object OrangeBrush7() => CreateBrush(0xFFFFFFFFu);
        public static object OrangeBrush8() => CreateBrush(0xFF000000u);
        public static object OrangeBrush9() => CreateBrush(0xFFFFFFFFu);
        public static object OrangeBrush10() => CreateBrush(0xFFFF8C00u);
        public static object OrangeBrush11() => CreateBrush(0xFF000000u);

        public static object GrayGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3");
        public static object GrayMirroredGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2");
        /// <summary>
        /// These are LiveCharts paints, separate from the Avalonia brushes, and a new one is built
        /// on each call.
        /// </summary>
        public static object GrayChartPaint1() => CreatePaint("#32CD32");
        public static object GrayChartPaint2() => CreatePaint("#101010");
        public static object GrayBrush1() => CreateBrush(0xFF373737u);
        public static object GrayBrush2() => CreateBrush(0xFF373737u);
        public static object GrayBrush3() => CreateBrush(0xFF696969u);
        public static object GrayBrush4() => CreateBrush(0xFF050505u);
        public static object GrayBrush5() => CreateBrush(0xFF101010u);
        public static object GrayBrush6() => CreateBrush(0xFFFFFFFFu);
        public static object GrayBrush7() => CreateBrush(0xFFFFFFFFu);
        public static object GrayBrush8() => CreateBrush(0xFF000000u);
        public static object GrayBrush9() => CreateBrush(0xFF202020u);
        public static object GrayBrush10() => CreateBrush(0xFF404040u);
        public static object GrayBrush11() => CreateBrush(0xFF606060u);

        public static object BlueGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3");
        public static object BlueMirroredGradient(IResourceHost host) => CreateGradient(host, "ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2");
        public static object BlueBrush1() => CreateBrush(0xFFFFFFFFu);
        public static object BlueBrush2() => CreateBrush(0xFF00BFFFu);
        public static object BlueBrush3() => CreateBrush(0xFFFFFFFFu);
        public static object BlueBrush4() => CreateBrush(0xFF303030u);
        public static object BlueBrush5() => CreateBrush(0xFF151515u);
    }
}
