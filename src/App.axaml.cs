/*
 * Sets up the Avalonia application: it loads the XAML resources, registers one dictionary of three
 * gradient colours per theme variant, and starts with the Main variant. Under the desktop lifetime
 * it installs handlers that log and swallow UI-thread and unobserved task exceptions. It then
 * builds the main window and view model and passes in the first-run flag. When the window opens,
 * it restores the saved size and position, but only a position that fits on an attached screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using ShowerManagerv3.Themes;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;
using System.Linq;

namespace ShowerManagerv3
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays false when the parameterless constructor is used; copied into
        /// MainWindow.IsFirstRun during startup.
        /// </summary>
        private readonly bool _isFirstRun;

        /// <summary>
        /// Leaves _isFirstRun false, so a window created through this path never counts as a first
        /// run.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// Program passes Velopack's first-run flag, which reaches MainWindow.IsFirstRun.
        /// </summary>
        public App(bool isFirstRun)
        {
            _isFirstRun = isFirstRun;
        }

        public override void Initialize()
        {
            // App.axaml is loaded first, so the theme dictionaries merged by InitializeResources
            // are added beside the resources it declares.
            AvaloniaXamlLoader.Load(this);
            InitializeResources();
            _ = this.TryFindResource("PrimaryColor", Avalonia.Styling.ThemeVariant.Default, out _);
        }

        private void InitializeResources()
        {
            // Makes the Main dictionary the active one at startup; the other variants take effect
            // only when RequestedThemeVariant is changed.
            RequestedThemeVariant = ThemeCatalog.Main;

            var resources = new ResourceDictionary();
            // Each value is ARGB as Color.FromUInt32 reads it, with a leading 0xFF for full
            // opacity; the three values become ThemeGradientStop1, ThemeGradientStop2 and
            // ThemeGradientStop3 for that variant.
            AddTheme(resources, ThemeCatalog.Main, 0xFF690010, 0xFF008BFF, 0xFF690010);
            // Dark and Light are Avalonia's built-in variants; the rest come from ThemeCatalog,
            // and all use the same three keys.
            AddTheme(resources, ThemeVariant.Dark, 0xFF000000, 0xFF404040, 0xFF000000);
            AddTheme(resources, ThemeVariant.Light, 0xFFFFFFFF, 0xFF909090, 0xFFFFFFFF);
            AddTheme(resources, ThemeCatalog.America, 0xFFFF0000, 0xFFFFFFFF, 0xFF0000FF);
            AddTheme(resources, ThemeCatalog.Meldenex, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.CherryVanilla, 0xFFFF0000, 0xFFFFFFFF, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Halloween, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.ShowerNoir, 0xFF000000, 0xFF000000, 0xFF000000);
            AddTheme(resources, ThemeCatalog.Ocean, 0xFF00BFFF, 0xFF0000FF, 0xFF00BFFF);
            AddTheme(resources, ThemeCatalog.RedAlert, 0xFFFF0000, 0xFF000000, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Sonic, 0xFF0000FF, 0xFFFFFFFF, 0xFF0000FF);
            AddTheme(resources, ThemeCatalog.Sunset, 0xFFFF0000, 0xFFFF8C00, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Sunflower, 0xFFFFFF00, 0xFF696900, 0xFFFFFF00);
            AddTheme(resources, ThemeCatalog.Terminal, 0xFF000000, 0xFF006400, 0xFF000000);
            AddTheme(resources, ThemeCatalog.Lanrolix, 0xFF0000FF, 0xFF008000, 0xFFFFFF00);
            AddTheme(resources, ThemeCatalog.Candy, 0xFFFF00F9, 0xFFFFFFFF, 0xFFFF00F9);
            AddTheme(resources, ThemeCatalog.Chelsie, 0xFFFF00F9, 0xFF0047FF, 0xFFFF00F9);
            AddTheme(resources, ThemeCatalog.Creamsicle, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.Forest, 0xFF007322, 0xFF824B00, 0xFF007322);
            AddTheme(resources, ThemeCatalog.Frosted, 0xFFFFFFFF, 0xFF909090, 0xFFFFFFFF);
            AddTheme(resources, ThemeCatalog.Golden, 0xFFFFA400, 0xFFFFFFFF, 0xFFFFA400);
            AddTheme(resources, ThemeCatalog.Watermelon, 0xFF00C300, 0xFFFF00F9, 0xFF00C300);
            // Merged once after all themes are added, beside the dictionaries App.axaml merges.
            Resources.MergedDictionaries.Add(resources);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Everything below runs only under the classic desktop lifetime; other lifetimes get no
            // window and no handlers.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Catch unhandled exceptions on the UI thread so the app doesn't vanish silently.
                Dispatcher.UIThread.UnhandledException += (_, e) =>
                {
                    // Logs to debug output only; setting Handled keeps the dispatcher from
                    // rethrowing, so the app keeps running.
                    System.Diagnostics.Debug.WriteLine($"[UIThread] Unhandled: {e.Exception}");
                    e.Handled = true;
                };

                // Catch unobserved task exceptions (async void / fire-and-forget).
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
                {
                    System.Diagnostics.Debug.WriteLine($"[TaskScheduler] Unobserved: {e.Exception}");
                    // Marks the exception observed after logging so the task system takes no
                    // further action on it.
                    e.SetObserved();
                };

                var vm = new MainWindowViewModel();
                var win = new MainWindow
                {
                    DataContext = vm,
                    IsFirstRun = _isFirstRun
                };

                win.Opened += (_, _) =>
                {
                    // Settings are read when the window opens, not when it is built, so the values
                    // are the ones current at that point.
                    var settings = vm._settings.Current;

                    // Restore size
                    if (settings.WindowWidth is > 0 && settings.WindowHeight is > 0)
                    {
                        // The pattern `is > 0` fails for null, so size is restored only when both
                        // stored dimensions are present and positive.
                        win.Width  = (double)settings.WindowWidth;
                        win.Height = (double)settings.WindowHeight;
                    }

                    // Restore position — only if the window is fully on a currently-attached screen,
                    // otherwise fall back to the screen the window actually opened on.
                    if (settings.WindowX.HasValue && settings.WindowY.HasValue)
                    {
                        // The whole stored rectangle must fit inside one screen's working area; a
                        // missing stored size is taken as 1000×700.
                        bool fits = win.Screens.All.Any(s =>
                            win.Screens.All.Contains(s) &&   // screen is currently attached
                            settings.WindowX.Value >= s.WorkingArea.X &&
                            settings.WindowY.Value >= s.WorkingArea.Y &&
                            settings.WindowX.Value + (settings.WindowWidth ?? 1000) <= s.WorkingArea.Right &&
                            settings.WindowY.Value + (settings.WindowHeight ?? 700)  <= s.WorkingArea.Bottom);

                        // A saved position that spans two monitors or lies off every screen fails
                        // this check and falls through to centring.
                        if (fits)
                        {
                            win.Position = new PixelPoint(settings.WindowX.Value, settings.WindowY.Value);
                        }
                        else if (win.Screens?.Primary is { } primary)
                        {
                            // Centre on primary screen as fallback
                            var x = primary.WorkingArea.X + (primary.WorkingArea.Width  - (int)(settings.WindowWidth  ?? 1000)) / 2;
                            // Example: a working area at X=0 that is 1920 wide and a stored width
                            // of 1000 give x = 0 + (1920 − 1000) / 2 = 460. The fallback runs only
                            // when a position was saved.
                            var y = primary.WorkingArea.Y + (primary.WorkingArea.Height - (int)(settings.WindowHeight ?? 700))  / 2;
                            win.Position = new PixelPoint(x, y);
                        }
                    }
                };

                // Assigning MainWindow hands the window to the desktop lifetime, which shows it
                // and ties the app's shutdown to it.
                desktop.MainWindow = win;
            }

            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// The dictionary's Key marks which theme variant it serves, so lookups of the
        /// ThemeGradientStop keys resolve against the dictionary for the active variant.
        /// </summary>
        private static void AddTheme(ResourceDictionary resources, ThemeVariant theme, uint stop1, uint stop2, uint stop3)
        {
            var dictionary = new ResourceDictionary();
            ((IThemeVariantProvider)dictionary).Key = theme;
            dictionary.Add("ThemeGradientStop1", Color.FromUInt32(stop1));
            dictionary.Add("ThemeGradientStop2", Color.FromUInt32(stop2));
            dictionary.Add("ThemeGradientStop3", Color.FromUInt32(stop3));
            resources.ThemeDictionaries.Add(theme, dictionary);
        }
    }
}
