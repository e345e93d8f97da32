/*
 * Entry point: it runs the Velopack startup hooks first, which set a flag on a first run or a
 * restart. It then starts Avalonia with the classic desktop lifetime and passes that flag to the
 * App.
 */
using System;
using Avalonia;
using Avalonia.Logging;
using Velopack;

namespace ShowerManagerv3;

internal static class Program
{
    /// <summary>
    /// Avalonia's desktop startup on Windows expects the main thread in a single-threaded
    /// apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        bool isFirstRun = false;

        // Velopack's startup must run before Avalonia starts, since Velopack may handle its own
        // command-line arguments here and end the process.
        VelopackApp.Build()
            .OnFirstRun(_ => isFirstRun = true)
            .OnRestarted(_ => isFirstRun = true)
            .Run();

        BuildAvaloniaApp(isFirstRun).StartWithClassicDesktopLifetime(args);
    }

    private static AppBuilder BuildAvaloniaApp(bool isFirstRun)
        => AppBuilder.Configure(() => new App(isFirstRun))
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace(LogEventLevel.Warning)
            .With(new X11PlatformOptions
            {
                EnableMultiTouch = false,
                EnableIme = false,
            });
}
