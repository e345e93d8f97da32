/*
 * Sets up the Avalonia application: it loads the app's XAML and, under the classic desktop
 * lifetime, creates the main window with a fresh MainWindowViewModel as its DataContext. It also
 * exposes two static events that carry a string, one for the start and one for the end of a
 * detected shower. Private factories build fixed brush palettes. Each palette is a run of opaque
 * solid colors followed by two diagonal gradients. The gradients' stop colors are looked up in
 * application resources by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Themes.Fluent;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Collections.Generic;
using Avalonia.Markup.Xaml.MarkupExtensions;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;

namespace ShowerManagerv3;

public partial class App : Application
{
    /// <summary>
    /// Being static, these events can be subscribed to without a reference to the App instance;
    /// each is raised with a sender and a string payload.
    /// </summary>
    public static event EventHandler<string>? DetectedShowerStarting;
    public static event EventHandler<string>? DetectedShowerEnding;

    public override void Initialize()
    {
        // This loads the app's XAML resources, which ResourceColor later looks up by key.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets a window; under any other lifetime no window is
        // created and only the base call runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindow = new MainWindow
            {
                DataContext = new MainWindowViewModel(),
            };

            // The window stays off the taskbar even while it is shown.
            mainWindow.ShowInTaskbar = false;
            desktop.MainWindow = mainWindow;
        }
        // Runs after MainWindow is assigned, so the base class already sees it.
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Six opaque solid colors given as 0xAARRGGBB literals, then two resource-driven gradients,
    /// eight entries in all; each call builds a new array and new gradient brushes.
    /// </summary>
    private IReadOnlyList<IBrush> CreateBluePaletteBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF5F9EA0),
        new ImmutableSolidColorBrush(0xFF00BFFF),
        new ImmutableSolidColorBrush(0xFF0000FF),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
        CreateThemeGradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
    };

    /// <summary>
    /// Thirteen entries: eleven solid colors followed by the same two gradients as the blue
    /// palette.
    /// </summary>
    private IReadOnlyList<IBrush> CreateRedPaletteBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFFFF0000),
        new ImmutableSolidColorBrush(0xFFFF0000),
        new ImmutableSolidColorBrush(0xFF8B0000),
        new ImmutableSolidColorBrush(0xFF303030),
        new ImmutableSolidColorBrush(0xFF151515),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFFFF0000),
        new ImmutableSolidColorBrush(0xFF8B0000),
        new ImmutableSolidColorBrush(0xFF000000),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
        CreateThemeGradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
    };

    /// <summary>
    /// Also thirteen entries, laid out like the red palette: eleven solids, then the two gradients.
    /// </summary>
    private IReadOnlyList<IBrush> CreateNavyPaletteBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFF0000FF),
        new ImmutableSolidColorBrush(0xFF0000FF),
        new ImmutableSolidColorBrush(0xFF00BFFF),
        new ImmutableSolidColorBrush(0xFF303030),
        new ImmutableSolidColorBrush(0xFF151515),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFF000000),
        new ImmutableSolidColorBrush(0xFFFFFFFF),
        new ImmutableSolidColorBrush(0xFF6495ED),
        new ImmutableSolidColorBrush(0xFF1E4E9B),
        new ImmutableSolidColorBrush(0xFF00008B),
        CreateThemeGradient("ThemeGradientStop1", "ThemeGradientStop2", "ThemeGradientStop3"),
        CreateThemeGradient("ThemeGradientStop2", "ThemeGradientStop1", "ThemeGradientStop2"),
    };

    private IReadOnlyList<IBrush> CreateOrangeAccentBrushes() => new IBrush[]
    {
        new ImmutableSolidColorBrush(0xFFFF8C00),
        new ImmutableSolidColorBrush(0xFFFF8C00),
    };

    /// <summary>
    /// The three keys become stops at offsets 0, 0.5 and 1. Passing the same key first and last, as
    /// the second gradient in each palette does, gives a symmetric fade out and back.
    /// </summary>
    private IBrush CreateThemeGradient(string firstStopKey, string middleStopKey, string lastStopKey)
    {
        // Relative points stretch the gradient from the top-left to the bottom-right corner of
        // whatever it paints, at any size; Reflect mirrors the stops beyond that span instead of
        // clamping them.
        var brush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            SpreadMethod = GradientSpreadMethod.Reflect,
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
        };
        brush.GradientStops.Add(new GradientStop(ResourceColor(firstStopKey), 0));
        brush.GradientStops.Add(new GradientStop(ResourceColor(middleStopKey), 0.5));
        brush.GradientStops.Add(new GradientStop(ResourceColor(lastStopKey), 1));
        return brush;
    }

    /// <summary>
    /// A key that is missing, or holds something other than a Color, yields default(Color). Every
    /// channel of that color is zero, so the stop is fully transparent and nothing throws.
    /// </summary>
    private Color ResourceColor(string key) => this.FindResource(key) is Color color ? color : default;
}
