/*
 * Headless UI tests of the started main window: hiding and showing pods and the re-laid pod grid,
 * the rule that one pod stays visible, one-at-a-time warning toasts, the app menu's window states
 * and close confirmation, settings and themes surviving a restart, and the update buttons in a
 * development run. Each test starts its own window, often in a fresh config folder. It drives the
 * window through Press and Pump so timers and queued dispatcher work run. Controls are found by
 * name or child index, and reflection reaches private fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using ShowerManagerv3.Themes;
using ShowerManagerv3.Views;
using Velopack;
using Xunit;

namespace ShowerManagerv3.Tests;

public class WindowTests
{
    /// <summary>
    /// Returns the pod grid's shape as [columns, rows], the pairs the layout asserts compare
    /// against.
    /// </summary>
    private static int[] Layout(MainWindow window)
    {
        var grid = window.Find<Grid>("PodContentGrid");
        return [grid.ColumnDefinitions.Count, grid.RowDefinitions.Count];
    }

    /// <summary>
    /// The hide item is found by position, as the fourth child of the settings flyout's panel, so
    /// reordering that panel breaks every test using it.
    /// </summary>
    private static Button HideButton(Pods pod) =>
        (Button)((StackPanel)((Flyout)pod.Find<Button>("PodSettingsBtn").Flyout!).Content!).Children[3];

    /// <summary>
    /// Finds a pod's header toggle by its Tag, the letters A to D and O used below; Single throws
    /// unless exactly one toggle has the tag.
    /// </summary>
    private static ToggleButton PodToggle(MainWindow window, string tag) =>
        window.Find<StackPanel>("PodToggles").Children.OfType<ToggleButton>().Single(toggle => (string)toggle.Tag! == tag);

    /// <summary>
    /// Toasts are windows owned by the main window, so the open ones are read from OwnedWindows.
    /// </summary>
    private static Warning[] Toasts(MainWindow window) => window.OwnedWindows.OfType<Warning>().ToArray();

    [AvaloniaFact]
    public void HidingPods_ReLaysTheRest_KeepsTheLastOne_AndShowingThemRestores()
    {
        var window = TestApp.Start();

        // Expected [columns, rows] after hiding pods 1 to 4 in turn, leaving four, three, two and
        // then one pod shown.
        int[][] layouts = [[2, 2], [3, 1], [2, 1], [1, 1]];
        for (var pod = 1; pod <= 4; pod++)
        {
            HideButton(window.Pod(pod)).Press();
            Assert.Equal(layouts[pod - 1], Layout(window));
        }
        // Hiding pod 1 from its menu also clears its header toggle, and the string count drops to
        // the one pod left.
        Assert.False(PodToggle(window, "A").IsChecked);
        Assert.Equal("1", window.ViewModel().VisiblePodCount);

        // Pod 5 is now the only one shown, so hiding it is refused: the grid stays 1 by 1 and
        // exactly one toast says why.
        HideButton(window.Pod(5)).Press();
        Assert.Equal([1, 1], Layout(window));
        Assert.Equal("Cannot hide all pods. At least one pod must remain visible.", Assert.Single(Toasts(window)).WarningText);

        // Pressing pod 5's toggle while it is the only pod shown must leave the toggle checked and
        // its cell visible.
        PodToggle(window, "O").Press();
        Assert.True(PodToggle(window, "O").IsChecked);
        Assert.True(((Grid)window.Find<Grid>("PodContentGrid").Children[4]).IsVisible);

        // Turning pods 1 to 4 back on restores three columns and two rows.
        foreach (var tag in new[] { "A", "B", "C", "D" })
            PodToggle(window, tag).Press();
        Assert.Equal([3, 2], Layout(window));
        // IsEffectivelyVisible also requires every ancestor to be visible, so pod 1's cell must be
        // shown again.
        Assert.True(window.Pod(1).IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public void APodWithARunningTimer_StaysShown()
    {
        var window = TestApp.Start();
        var pod = window.Pod(1);
        // Pod 1 gets room 0 and is saved, then its timer is started so the pod counts as running.
        pod.Configure(0);
        pod.Find<Button>("StartTimerBtn").Press();

        // Press unchecks the toggle first, so finding it checked again means the hide of a running
        // pod was undone.
        PodToggle(window, "A").Press();

        Assert.True(PodToggle(window, "A").IsChecked);
        Assert.True(((Grid)window.Find<Grid>("PodContentGrid").Children[0]).IsVisible);
        var menu = pod.Find<Button>("PodSettingsBtn");
        // The menu is opened before reading the hide button, as a user would see it.
        menu.Flyout!.ShowAt(menu);
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        Assert.False(HideButton(pod).IsEnabled);
    }

    [AvaloniaTheory]
    [InlineData("""{ "HideOtherPod": 2, "Pod5ShowerOrder": "1" }""", false)]
    [InlineData("""{ "HideOtherPod": 1, "Pod5ShowerOrder": "" }""", false)]
    [InlineData("""{ "HideOtherPod": 1, "Pod5ShowerOrder": "1" }""", true)]
    public void HideOtherPod_HidesTheOtherPodAtStart(string shared, bool shown)
    {
        var folder = TestApp.NewConfigFolder();
        File.WriteAllText(TestApp.SettingsFile(folder, "shared.json"), shared);

        var window = TestApp.Start(folder);

        Assert.Equal(shown, ((Grid)window.Find<Grid>("PodContentGrid").Children[4]).IsVisible);
        Assert.Equal(shown ? [3, 2] : new[] { 2, 2 }, Layout(window));
    }

    [AvaloniaFact]
    public void WarningToasts_AppearOneAtATime()
    {
        var window = TestApp.Start();

        // Two toasts requested back to back: the second waits until the first one closes.
        window.ShowWarningToast("first");
        window.ShowWarningToast("second");
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        Assert.Equal("first", Assert.Single(Toasts(window)).WarningText);

        Toasts(window)[0].Close();
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        Assert.Equal("second", Assert.Single(Toasts(window)).WarningText);
    }

    [AvaloniaFact]
    public void AppMenu_MinimizesMaximizesAndRestores()
    {
        var window = TestApp.Start();
        var menu = (StackPanel)((Flyout)window.Find<Button>("AppMenuBtn").Flyout!).Content!;
        // Menu items are reached by position: 0 minimizes, 1 maximizes or restores, 2 closes.
        var maximize = (Button)menu.Children[1];

        maximize.Press();
        Assert.Equal(WindowState.Maximized, window.WindowState);
        // While maximized, the item's label, the second child of its content panel, reads Restore.
        Assert.Equal("Restore", ((TextBlock)((StackPanel)maximize.Content!).Children[1]).Text);

        maximize.Press();
        Assert.Equal(WindowState.Normal, window.WindowState);
        Assert.Equal(new CornerRadius(10), window.Find<Border>("ParentCont").CornerRadius);

        ((Button)menu.Children[0]).Press();
        Assert.Equal(WindowState.Minimized, window.WindowState);
    }

    [AvaloniaFact]
    public void CloseFromTheAppMenu_AsksWhileAPodIsConfigured_AndSavesTheSettings()
    {
        var folder = TestApp.NewConfigFolder();
        var window = TestApp.Start(folder);
        // Pod 2 picks rooms 3 then 1, so closing asks first and the saved order should be "3,1".
        window.Pod(2).Configure(3, 1);
        var close = (Button)((StackPanel)((Flyout)window.Find<Button>("AppMenuBtn").Flyout!).Content!).Children[2];

        // Each close opens one dialog. Answering No and closing the dialog both keep the window.
        // Yes closes it. Each answer is followed by 1300 ms of pumping.
        close.Press();
        var dialog = Assert.Single(window.OwnedWindows.OfType<DialogWindow>());
        ((Button)dialog.GetVisualDescendants().OfType<Button>().Single(button => (string)button.Content! == "No")).Press();
        TestApp.Pump(TimeSpan.FromMilliseconds(1300));
        Assert.True(window.IsVisible);

        close.Press();
        dialog = Assert.Single(window.OwnedWindows.OfType<DialogWindow>());
        dialog.Close();
        TestApp.Pump(TimeSpan.FromMilliseconds(1300));
        Assert.True(window.IsVisible);

        close.Press();
        dialog = Assert.Single(window.OwnedWindows.OfType<DialogWindow>());
        ((Button)dialog.GetVisualDescendants().OfType<Button>().Single(button => (string)button.Content! == "Yes")).Press();
        TestApp.Pump(TimeSpan.FromMilliseconds(1300));
        Assert.False(window.IsVisible);
        // After the window has closed, shared.json in the config folder holds pod 2's order.
        Assert.Equal("3,1", JsonNode.Parse(File.ReadAllText(TestApp.SettingsFile(folder, "shared.json")))!["Pod2ShowerOrder"]!.GetValue<string>());
    }

    [AvaloniaFact]
    public void Settings_ComeBackAfterARestart_IntoAConfigFolderNotYetMade()
    {
        // This subfolder does not exist yet, so saving must create it.
        var folder = System.IO.Path.Combine(TestApp.NewConfigFolder(), "config");
        var window = TestApp.Start(folder);
        var settingsBtn = window.Find<Button>("SettingsBtn");
        settingsBtn.Flyout!.ShowAt(settingsBtn);
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        var slider = window.Find<Slider>("VolumeSlider");
        slider.Value = 40;
        // The value is set, then a left-button release is raised on the slider, after which the
        // volume must already be in the view model and in user.json.
        var pointer = new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true);
        slider.RaiseEvent(new PointerReleasedEventArgs(slider, pointer, slider, default, 0,
            new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonReleased), KeyModifiers.None, MouseButton.Left));
        Assert.Equal(40, window.ViewModel().Volume);
        Assert.Contains("\"Volume\": 40", File.ReadAllText(TestApp.SettingsFile(folder, "user.json")));

        // Rooms 1 then 0 and a new size are set before closing. The second Start in the same
        // folder must read back the volume, size and order.
        window.Pod(1).Configure(1, 0);
        window.Width = 1100;
        window.Height = 750;
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        window.Close();
        TestApp.Pump(TimeSpan.FromMilliseconds(50));

        window = TestApp.Start(folder);
        Assert.Equal(40, window.ViewModel().Volume);
        Assert.Equal(1100, window.Width);
        Assert.Equal(750, window.Height);
        Assert.Equal("1,0", window.Pod(1).ViewModel.ShowerOrderHistory);
    }

    [AvaloniaFact]
    public void Themes_ChangeTheWindowAndPodColours_AndComeBackAfterARestart()
    {
        var folder = TestApp.NewConfigFolder();
        var window = TestApp.Start(folder);
        var settingsBtn = window.Find<Button>("SettingsBtn");
        settingsBtn.Flyout!.ShowAt(settingsBtn);
        TestApp.Pump(TimeSpan.FromMilliseconds(50));
        // Theme buttons inside the settings box are matched by their CommandParameter, the theme's
        // name.
        Button Theme(string name) => window.Find<Border>("SettingsBox").GetVisualDescendants().OfType<Button>()
            .First(button => name.Equals(button.CommandParameter));
        // The first gradient stops of the outer border and of pod 1's cell border show whether a
        // theme reaches both.
        Color WindowStop() => ((LinearGradientBrush)window.Find<Border>("ParentCont").Background!).GradientStops[0].Color;
        Color PodStop() => ((LinearGradientBrush)((Border)((Grid)window.Find<Grid>("PodContentGrid").Children[0]).Children[0]).Background!).GradientStops[0].Color;

        Theme("Ocean").Press();
        Assert.Equal(ThemeCatalog.Ocean, Application.Current!.ActualThemeVariant);
        Assert.Equal(Color.FromUInt32(0xFF00BFFF), WindowStop());
        Assert.Equal(Color.FromUInt32(0xFF0000FF), PodStop());

        Theme("Frosted").Press();
        Assert.Equal(Colors.White, WindowStop());
        Assert.Equal(Color.FromUInt32(0xFF909090), PodStop());

        Theme("Dark").Press();
        Assert.Equal(Colors.Black, WindowStop());
        Assert.Equal(Color.FromUInt32(0xFF404040), PodStop());

        window.Close();
        // Dark, the last theme chosen, must come back after restarting in the same folder.
        TestApp.Start(folder);
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
    }

    [AvaloniaFact]
    public void Updates_AreNotCheckedInADevelopmentRun_AndAFailedInstallerDownloadIsReported()
    {
        var window = TestApp.Start();
        // In a development run the update check does not run: the button is disabled and its dot
        // hidden.
        Assert.False(window.Find<Button>("UpdateBtn").IsEnabled);
        Assert.False(window.Find<Ellipse>("UpdateDot").IsVisible);

        // A waiting toast comes first. Closing it lets the failure toast through, and the app may
        // still close afterwards.
        window.Find<Button>("DownloadInstallerBtn").Press();
        TestApp.Pump(TimeSpan.FromMilliseconds(500));
        Assert.Equal("Downloading installer. Please wait...", Assert.Single(Toasts(window)).WarningText);
        Toasts(window)[0].Close();
        TestApp.Pump(TimeSpan.FromMilliseconds(50));

        Assert.Equal("Unable to download or run installer.", Assert.Single(Toasts(window)).WarningText);
        Assert.True(window.ViewModel().CanCloseApp);

        // An update whose download fails (this run is no installed build) lets the app close again.
        typeof(MainWindow).GetField("_newVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(window, new UpdateInfo(new VelopackAsset(), false, null, []));
        // With the private field set, pressing update asks first. After Yes, no Update window may
        // remain owned.
        window.Find<Button>("UpdateBtn").Press();
        var dialog = Assert.Single(window.OwnedWindows.OfType<DialogWindow>());
        ((Button)dialog.GetVisualDescendants().OfType<Button>().Single(button => (string)button.Content! == "Yes")).Press();
        TestApp.Pump(TimeSpan.FromMilliseconds(500));
        Assert.True(window.ViewModel().CanCloseApp);
        Assert.Empty(window.OwnedWindows.OfType<Update>());
    }
}
