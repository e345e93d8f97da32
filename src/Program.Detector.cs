using System;
using System.IO;
using Velopack;
using Avalonia;

namespace ShowerManagerv3;

sealed class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // The log is truncated at every launch. ReadWrite sharing lets it be read while the app
        // runs.
        using var appLogStream = File.Open("app.log", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
        appLogStream.SetLength(0);
        var appLogger = new StreamWriter(appLogStream) { AutoFlush = true };
        // From here on, stderr goes to app.log and stdout goes to vad_mask_audio_only.log. The
        // writers flush on every write, so no output is lost when the app exits or crashes.
        Console.SetError(appLogger);

        using var currentAudioLogStream = File.Open("vad_mask_audio_only.log", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
        currentAudioLogStream.SetLength(0);
        var currentAudioLogger = new StreamWriter(currentAudioLogStream) { AutoFlush = true };
        Console.SetOut(currentAudioLogger);

        // Velopack must run first, before Avalonia starts, so it can handle its install and update
        // hooks.
        VelopackApp.Build().Run();
        
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
