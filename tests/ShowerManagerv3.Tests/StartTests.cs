/*
 * Headless UI tests that start the main window through TestApp and check its state at launch. A
 * user.json written into a fresh config folder before Start supplies the saved size. The checks
 * read the pod grid, pod names, a private first-run flag and the welcome box.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ShowerManagerv3.Views;
using Xunit;

namespace ShowerManagerv3.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void Start_OpensFivePodsInTheFivePodLayout_WithFirstRunFlagAndSavedBounds()
    {
        var folder = TestApp.NewConfigFolder();
        File.WriteAllText(TestApp.SettingsFile(folder, "user.json"), """{ "WindowWidth": 1000, "WindowHeight": 700 }""");

        var window = TestApp.Start(folder);

        var grid = window.Find<Grid>("PodContentGrid");
        Assert.Equal(3, grid.ColumnDefinitions.Count);
        Assert.Equal(2, grid.RowDefinitions.Count);
        Assert.Equal(["Alpha", "Bravo", "Charlie", "Delta", "Other"],
            Enumerable.Range(1, 5).Select(n => window.Pod(n).ViewModel.PodName));
        // The fifth pod's cell spans both rows of the three-by-two grid.
        Assert.Equal(2, Grid.GetRowSpan((Grid)grid.Children[4]));
        // HeadlessApp is built with isFirstRun true, so the window should hold that flag.
        Assert.True((bool)typeof(MainWindow).GetField("_firstRun", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!);
        Assert.Equal(1000, window.Width);
        Assert.Equal(700, window.Height);
    }

    [AvaloniaFact]
    public void WelcomeBox_ShowsWhenTheWindowOpens_AndCloses()
    {
        var window = TestApp.Start();
        Assert.True(window.ViewModel().WelcomeBoxOpened);

        window.Find<Button>("WelcomeCloseBtn").Press();

        Assert.False(window.ViewModel().WelcomeBoxOpened);
    }
}
