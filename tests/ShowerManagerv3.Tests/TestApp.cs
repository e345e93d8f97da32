using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ShowerManagerv3;
using ShowerManagerv3.Tests;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace ShowerManagerv3.Tests;

public static class TestApp
{
    private static readonly ClassicDesktopStyleApplicationLifetime Lifetime = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewConfigFolder());
        return AppBuilder.Configure<HeadlessApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static string NewConfigFolder() => Directory.CreateTempSubdirectory("smv3-").FullName;

    /// <summary>
    /// Starts the program's window as App does under the desktop lifetime, with its settings in
    /// configFolder (a new empty one when none is given), and shows it.
    /// </summary>
    public static MainWindow Start(string? configFolder = null)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFolder ?? NewConfigFolder());
        Application.Current!.OnFrameworkInitializationCompleted();
        var window = (MainWindow)Lifetime.MainWindow!;
        window.Show();
        // Long enough for the profile's theme to be applied, which MainWindow also does 200 ms on.
        Pump(TimeSpan.FromMilliseconds(300));
        return window;
    }

    public static string SettingsFile(string configFolder, string name)
    {
        Directory.CreateDirectory(Path.Combine(configFolder, "ShowerManagerv3"));
        return Path.Combine(configFolder, "ShowerManagerv3", name);
    }

    public static MainWindowViewModel ViewModel(this MainWindow window) => (MainWindowViewModel)window.DataContext!;

    public static T Find<T>(this Control scope, string name) where T : Control => scope.FindControl<T>(name)!;

    public static Pods Pod(this MainWindow window, int number) =>
        (Pods)window.Find<ContentControl>($"Pod{number}Content").Content!;

    public static ToggleButton Room(this Pods pod, int index) =>
        (ToggleButton)((Grid)pod.Find<Grid>("RoomGridContainer").Children[index]).Children[0];

    public static Grid RoomGrid(this Pods pod, int index) => (Grid)pod.Find<Grid>("RoomGridContainer").Children[index];

    /// <summary>
    /// A user's click: a toggle button changes state first, then Click is raised.
    /// </summary>
    public static void Press(this Button button)
    {
        if (button is ToggleButton toggle)
            toggle.IsChecked = toggle.IsChecked != true;
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Pump(TimeSpan.FromMilliseconds(20));
    }

    /// <summary>
    /// Picks the rooms in the order given and saves the pod.
    /// </summary>
    public static void Configure(this Pods pod, params int[] rooms)
    {
        foreach (var room in rooms)
            pod.Room(room).Press();
        pod.Find<Button>("PodSaveBtn").Press();
    }

    /// <summary>
    /// Sets the running room's start back by the seconds given, as if they had passed, and lets
    /// the timer tick.
    /// </summary>
    public static void RunTo(this Pods pod, double seconds)
    {
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var start = DateTime.Now.AddSeconds(-seconds);
        var showerTime = (int)typeof(Pods).GetField("_showerTime", flags)!.GetValue(pod)!;
        typeof(Pods).GetField("_startTime", flags)!.SetValue(pod, start);
        typeof(Pods).GetField("_endTime", flags)!.SetValue(pod, start.AddSeconds(showerTime));
        Pump(TimeSpan.FromMilliseconds(300));
    }

    /// <summary>
    /// Runs the dispatcher, timers included, for the time given.
    /// </summary>
    public static void Pump(TimeSpan time)
    {
        using var done = new CancellationTokenSource(time);
        Dispatcher.UIThread.MainLoop(done.Token);
    }

    /// <summary>
    /// The program's App under the desktop lifetime, which the headless session does not give,
    /// started as Velopack's first run.
    /// </summary>
    private sealed class HeadlessApp() : App(isFirstRun: true)
    {
        public override void RegisterServices()
        {
            ApplicationLifetime = Lifetime;
            base.RegisterServices();
        }
    }
}
