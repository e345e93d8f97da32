/*
 * Entry point: Velopack's startup hooks run first, then Avalonia starts on the classic desktop
 * lifetime with platform detection, the Inter font, trace logging, and X11 multi-touch and IME
 * turned off.
 */
using System;
using Avalonia;
using Avalonia.Logging;
using Velopack;
using Velopack.Locators;

namespace ShowerManagerv3;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        VelopackApp.Build()
            .OnRestarted(_ => { }) // called after an update restarts the app
            .Run();

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .LogToTrace()
        .With(new X11PlatformOptions
        {
            EnableMultiTouch = false,
            EnableIme = false,
        });
}
