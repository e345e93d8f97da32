/*
 * Starts the desktop app. It hooks process-wide exception handlers, loads persisted climb history
 * into a new main view model, and builds the main window around that view model. It restores and
 * saves the window's size and position through the shared persistence settings. The steps run in a
 * fixed order: history is loaded before the window exists, key-binding glyphs are refreshed only
 * after DataContext is set, and an update check is queued on a thread-pool task 1.5 seconds later.
 * The palette helpers return solid ARGB brushes followed by diagonal gradients whose stop colours
 * are looked up from application resources by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ShowerManagerv3.Services;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Velopack;

namespace ShowerManagerv3;

public partial class App : Application
{
    public override void Initialize()
    {
        // Loads the markup paired with this class, which fills the application resources and
        // styles that ThemeColor later searches.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Every step below applies only to the desktop lifetime; under any other lifetime only the
        // base call at the end runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Catch unhandled exceptions on the UI thread so the app doesn't vanish silently.
            Avalonia.Threading.Dispatcher.UIThread.UnhandledException += (_, e) =>
            {
                // Setting Handled stops the exception from propagating further, so this debug line
                // is its only trace and the UI keeps running.
                System.Diagnostics.Debug.WriteLine($"[UIThread] Unhandled: {e.Exception}");
                e.Handled = true;
            };

            // Catch unobserved task exceptions (async void / fire-and-forget).
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                System.Diagnostics.Debug.WriteLine($"[TaskScheduler] Unobserved: {e.Exception}");
                // SetObserved keeps the runtime from escalating the faulted task's exception after
                // this handler; it is written to debug output first.
                e.SetObserved();
            };

            // Load all persisted data
            var persistence = PersistenceService.Instance;
            // History is read synchronously, before the window is built, so the view model holds
            // its data before any binding reads it.
            var logs = persistence.LoadHistory();

            var vm = new MainWindowViewModel();
            // Merges these logs with the view model's in-session ClimbLogs and drops exact
            // duplicates.
            vm.LoadFromHistory(logs);

            var win = new MainWindow
            {
                DataContext = vm
            };
            // Has to follow the DataContext assignment, because ReloadKeyBindings does nothing
            // unless DataContext is a MainWindowViewModel.
            win.ReloadKeyBindings();
            
            // Start a background task to check for updates after opening
            Task.Run(async () => 
            {
                // The delay lets the window get on screen before the check starts; the task is not
                // awaited, so startup does not wait for it.
                await Task.Delay(TimeSpan.FromSeconds(1.5));
                await UpdateService.Instance.CheckForUpdatesAndNotifyAsync();
            });

            win.Opened += (_, _) =>
            {
                var settings = persistence.Settings;

                // Restore size
                if (settings.WindowWidth is > 0 && settings.WindowHeight is > 0)
                {
                    // Size is restored only when both saved values are positive; a missing or zero
                    // value in either keeps the size set by the markup.
                    win.Width  = (double)settings.WindowWidth;
                    win.Height = (double)settings.WindowHeight;
                }

                // Restore position — only if the window is fully on a currently-attached screen,
                // otherwise fall back to the screen the window actually opened on.
                if (settings.WindowX.HasValue && settings.WindowY.HasValue)
                {
                    var savedScreens = win.Screens;
                    // A saved position fits a screen when the whole window rectangle lies inside
                    // that screen's working area; 1000 by 700 is used when no size was saved.
                    // Example: with a working area 1920 wide starting at 0, a saved X of 1000 and
                    // width 900 give a right edge of 1900, which fits; a width of 1000 gives 2000,
                    // which fails.
                    bool fits = savedScreens.All.Any(s =>
                        win.Screens.All.Contains(s) &&   // screen is currently attached
                        settings.WindowX.Value >= s.WorkingArea.X &&
                        settings.WindowY.Value >= s.WorkingArea.Y &&
                        settings.WindowX.Value + (settings.WindowWidth ?? 1000) <= s.WorkingArea.Right &&
                        settings.WindowY.Value + (settings.WindowHeight ?? 700)  <= s.WorkingArea.Bottom);

                    if (fits)
                    {
                        win.Position = new Avalonia.PixelPoint(settings.WindowX.Value, settings.WindowY.Value);
                    }
                    else if (win.Screens?.Primary is { } primary)
                    {
                        // Centre on primary screen as fallback
                        var x = primary.WorkingArea.X + (primary.WorkingArea.Width  - (settings.WindowWidth  ?? 1000)) / 2;
                        // Centres the saved or default size on the primary screen. Example: a 1920
                        // by 1040 working area at 0,0 with the default 1000 by 700 gives x = 460
                        // and y = 170. The division is on integers, and with no primary screen the
                        // window stays where it opened.
                        var y = primary.WorkingArea.Y + (primary.WorkingArea.Height - (settings.WindowHeight ?? 700))  / 2;
                        win.Position = new Avalonia.PixelPoint(x, y);
                    }
                }
            };

            win.Closing += async (_, e) =>
            {
                var settings = persistence.Settings;
                // The int cast truncates width and height to whole numbers; the position comes
                // straight from the window in pixels.
                settings.WindowWidth  = (int)win.Width;
                settings.WindowHeight = (int)win.Height;
                settings.WindowX      = win.Position.X;
                settings.WindowY      = win.Position.Y;
                // The settings object is changed in place, then SaveSettings and FlushAsync
                // persist it in that order.
                persistence.SaveSettings(settings);
                await persistence.FlushAsync();
            };

            desktop.MainWindow = win;

            desktop.Exit += (_, _) => vm.Dispose();
        }

        base.OnFrameworkInitializationCompleted();
    }

    // ── Theme brush palettes (in resource declaration order) ──

    private IBrush[] CreateOrangeThemeBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF303030),
        new ImmutableSolidColorBrush(0xFF151515),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFA500),
        new ImmutableSolidColorBrush(0xFFFF8C00),
        new ImmutableSolidColorBrush(0xFFFF0000),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
        CreateThemeGradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
    };

    private IBrush[] CreateYellowThemeBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFFFFFF00),
        new ImmutableSolidColorBrush(0xFFFFFF00),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF303030),
        new ImmutableSolidColorBrush(0xFF151515),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFFF00),
        new ImmutableSolidColorBrush(0xFF9B9B00),
        new ImmutableSolidColorBrush(0xFF696900),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
        CreateThemeGradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
    };

    private IBrush[] CreateGreenThemeBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFF00CD00),
        new ImmutableSolidColorBrush(0xFF00FF00),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF32CD32),
        new ImmutableSolidColorBrush(0xFF008000),
        new ImmutableSolidColorBrush(0xFF006400),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
    };

    /// <summary>
    /// Builds a top-left to bottom-right gradient with stops at 0, 0.5 and 1; Reflect mirrors the
    /// pattern wherever it is drawn beyond that range. Colours are copied from resources when this
    /// runs, so a later resource change does not update a brush already built.
    /// </summary>
    private LinearGradientBrush CreateThemeGradient(string startKey, string middleKey, string endKey) => new LinearGradientBrush
    {
        StartPoint   = new RelativePoint(0, 0, RelativeUnit.Relative),
        EndPoint     = new RelativePoint(1, 1, RelativeUnit.Relative),
        SpreadMethod = GradientSpreadMethod.Reflect,
        GradientStops =
        {
            new GradientStop(ThemeColor(startKey), 0),
            new GradientStop(ThemeColor(middleKey), 0.5),
            new GradientStop(ThemeColor(endKey), 1),
        }
    };

    /// <summary>
    /// A missing key, or a key whose value is not a Color (a brush, for example), yields
    /// default(Color): every channel is zero, so the colour is fully transparent.
    /// </summary>
    private Color ThemeColor(string key) =>
        this.TryFindResource(key, out var value) && value is Color color ? color : default;
}
