/*
 * Headless UI tests that start the app window, pick a pod and drive it through its buttons, then
 * check its classes, bound readouts and layout. The timer tests give a room one minute, so
 * warnings, out-of-time and added time can be checked at second marks. RunTo and Pump let time
 * pass before each check. Some tests reach private MainWindow fields by reflection to read the
 * sound queue. One test writes a shared.json into a fresh config folder before start, so that a
 * saved shower order is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using LiveChartsCore.SkiaSharpView;
using ShowerManagerv3.Views;
using Xunit;

namespace ShowerManagerv3.Tests;

public class PodTests
{
    /// <summary>
    /// Alpha with its first room, given one minute, saved and started.
    /// </summary>
    private static Pods StartOneMinuteRoom()
    {
        // One minute instead of the default 15 keeps the timer tests short: the warning checks
        // below fall at 20, 40 and 60 seconds.
        var pod = TestApp.Start().Pod(1);
        pod.ViewModel.ShowerTime1 = 1;
        // Only room index 0 is picked and saved, so the timer starts on it.
        pod.Configure(0);
        pod.Find<Button>("StartTimerBtn").Press();
        return pod;
    }

    [AvaloniaFact]
    public void ConfigurePod_SavesTheClickOrder_DimsTheOthers_AndResetClearsIt()
    {
        var window = TestApp.Start();
        var pod = window.Pod(1);
        var save = pod.Find<Button>("PodSaveBtn");
        var reset = pod.Find<Button>("PodResetBtn");
        // With no room picked, there is nothing to save or reset.
        Assert.False(save.IsEnabled);
        Assert.False(reset.IsEnabled);

        // Rooms are pressed out of index order, so the saved order has to follow the clicks rather
        // than the indexes.
        pod.Room(1).Press();
        pod.Room(0).Press();
        pod.Room(2).Press();
        // The first room clicked is marked IsFirst.
        Assert.Contains("IsFirst", pod.Room(1).Classes);
        Assert.True(save.IsEnabled && reset.IsEnabled);
        Assert.True(window.ViewModel().IsAnyPodConfigured);

        save.Press();
        // Clicks on rooms 1, 0 and 2 give the order [1, 0, 2].
        Assert.Equal([1, 0, 2], pod.ViewModel._showerOrder);
        Assert.All([0, 1, 2], room => Assert.Contains("Active", pod.RoomGrid(room).Classes));
        Assert.Contains("Showering", pod.RoomGrid(1).Classes);
        // Room 3 was not picked, so it is Inactive and dimmed to opacity 0.1; the picked rooms are
        // Active, and the first in order is Showering.
        Assert.Contains("Inactive", pod.RoomGrid(3).Classes);
        Assert.Equal(0.1, pod.RoomGrid(3).Opacity);
        Assert.True(pod.Find<Button>("StartTimerBtn").IsEnabled);

        // Reset empties the order and restores all four rooms, and the window no longer counts the
        // pod as configured.
        reset.Press();
        Assert.Empty(pod.ViewModel._showerOrder);
        Assert.All(Enumerable.Range(0, 4), room =>
        {
            Assert.DoesNotContain("Active", pod.RoomGrid(room).Classes);
            Assert.DoesNotContain("Inactive", pod.RoomGrid(room).Classes);
            Assert.True(pod.Room(room).IsEnabled);
        });
        Assert.False(save.IsEnabled);
        Assert.False(pod.Find<Button>("StartTimerBtn").IsEnabled);
        Assert.False(window.ViewModel().IsAnyPodConfigured);
    }

    [AvaloniaFact]
    public void TimeARoom_GivesTheThreeWarningsAndOutOfTime()
    {
        var pod = StartOneMinuteRoom();
        var percentage = pod.Find<TextBlock>("PercentageText");
        var icons = pod.Find<Grid>("MiniWarningContainer1").Children;
        // The sound worker is stopped, so the spoken warnings stay in its queue to be read.
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var window = (MainWindow)TopLevel.GetTopLevel(pod)!;
        ((CancellationTokenSource)typeof(MainWindow).GetField("_soundWorkerCts", flags)!.GetValue(window)!).Cancel();
        var sounds = ((Channel<string>)typeof(MainWindow).GetField("_soundQueue", flags)!.GetValue(window)!).Reader;

        // Of 60 seconds, 9.8 s is 16.3%, shown as 16%; 16.3% of 360 degrees is about 58.8, which
        // is why the arc is checked against the range 58 to 61.
        pod.RunTo(9.8);
        Assert.Equal("16%", percentage.Text);
        Assert.InRange(pod.Find<Arc>("ProgressCircleForeground").SweepAngle, 58, 61);
        Assert.NotEqual("--:--", pod.ViewModel.CurrentRoomStartTime);
        Assert.StartsWith("00:", pod.ViewModel.CurrentRoomTotalTime);
        Assert.StartsWith("00:4", pod.ViewModel.CurrentRoomRemainingTime);

        // Each check runs just past a mark: at 20.1 s only the first warning icon is lit.
        pod.RunTo(20.1);
        Assert.Contains("Active", icons[0].Classes);
        Assert.DoesNotContain("Active", icons[1].Classes);

        pod.RunTo(40.1);
        Assert.Contains("Active", icons[1].Classes);

        // At the full minute the third icon lights, the percentage reads OOT and Add time is
        // disabled.
        pod.RunTo(60.1);
        Assert.Contains("Active", icons[2].Classes);
        Assert.Equal("OOT", percentage.Text);
        Assert.Contains("Active", pod.Find<Button>("ThirdWarningBtn").Classes);
        Assert.Contains("Done", pod.Find<Button>("FirstWarningBtn").Classes);
        Assert.False(pod.Find<Button>("AddTimeBtn").IsEnabled);
        // TryRead drains what is queued without waiting, in the order the sounds were requested.
        var queued = new List<string>();
        while (sounds.TryRead(out var file))
            queued.Add(file);
        // The queued paths include the pod's name, Alpha, and come in the order of the warnings.
        Assert.Equal([@"tts\female\type1\Alpha\5minutewarning.mp3", @"tts\female\type1\Alpha\10minutewarning.mp3",
            @"tts\female\type1\Alpha\outoftime.mp3"], queued);
    }

    [AvaloniaFact]
    public void WarningButton_StopsItsOwnBlinking_AndShowerDoneSkipsTheWarning()
    {
        var pod = StartOneMinuteRoom();
        var first = pod.Find<Button>("FirstWarningBtn");

        // Pressing the lit first warning should leave it Done and no longer Active; the 1.2 s pump
        // lets the press take effect before the classes are read.
        pod.RunTo(20.1);
        first.Press();
        TestApp.Pump(TimeSpan.FromMilliseconds(1200));
        Assert.Contains("Done", first.Classes);
        Assert.DoesNotContain("Active", first.Classes);

        // With the shower marked done, the second warning at 40 s is marked Done and its mini icon
        // stays off.
        pod.Find<ToggleButton>("ToggleShowerDoneBtn").Press();
        pod.RunTo(40.1);
        Assert.Contains("Done", pod.Find<Button>("SecondWarningBtn").Classes);
        Assert.DoesNotContain("Active", pod.Find<Grid>("MiniWarningContainer1").Children[1].Classes);
    }

    [AvaloniaFact]
    public void StopRestartAndAddTime_ControlTheRunningRoom()
    {
        var pod = StartOneMinuteRoom();
        var restart = pod.Find<Button>("RestartTimerBtn");
        Assert.True(restart.IsVisible);
        Assert.True(pod.ViewModel.IsShowerTimerRunning);

        pod.RunTo(30);
        // Add time gives 60 seconds (AddedTimeSeconds) to both the room's time and its end time.
        pod.Find<Button>("AddTimeBtn").Press();
        pod.RunTo(30);
        // About 30 s were left, so some 90 s remain after the extra minute; prefixing 00: turns
        // the mm:ss readout into hh:mm:ss for TimeSpan.Parse, e.g. 01:30 becomes 1 min 30 s, which
        // is more than 80 s.
        Assert.True(TimeSpan.Parse("00:" + pod.ViewModel.CurrentRoomRemainingTime) > TimeSpan.FromSeconds(80));

        restart.Press();
        // Restart stops the timer and starts it again, so progress returns to 0% with a timer
        // still set.
        TestApp.Pump(TimeSpan.FromMilliseconds(300));
        Assert.Equal("0%", pod.Find<TextBlock>("PercentageText").Text);
        Assert.NotNull(pod.ShowerTimer);

        // Stopping clears the timer, shows Idle and records room 1's end time.
        pod.Find<Button>("StopTimerBtn").Press();
        Assert.Null(pod.ShowerTimer);
        Assert.False(pod.ViewModel.IsShowerTimerRunning);
        Assert.Equal("Idle", pod.Find<TextBlock>("PercentageText").Text);
        Assert.NotEqual("--:--", pod.ViewModel.Room1EndTime);
        Assert.True(pod.Find<Button>("StartTimerBtn").IsVisible);
    }

    [AvaloniaFact]
    public void NextAndPreviousRoom_FollowTheShowerOrder()
    {
        var pod = TestApp.Start().Pod(1);
        // The order is 2, 0, 1: Next walks 2 to 0 to 1, Previous walks back, and each button turns
        // off at its end of the order.
        pod.Configure(2, 0, 1);
        var next = pod.Find<Button>("NextRoomBtn");
        var previous = pod.Find<Button>("PreviousRoomBtn");

        next.Press();
        Assert.Contains("Showered", pod.RoomGrid(2).Classes);
        Assert.Contains("Showering", pod.RoomGrid(0).Classes);
        Assert.True(previous.IsEnabled);

        next.Press();
        Assert.Contains("Showering", pod.RoomGrid(1).Classes);
        Assert.False(next.IsEnabled);

        // Going back from room 1 to room 0 drops Showering from room 1 and enables Next again.
        previous.Press();
        Assert.Contains("Showering", pod.RoomGrid(0).Classes);
        Assert.DoesNotContain("Showering", pod.RoomGrid(1).Classes);
        Assert.True(next.IsEnabled);

        previous.Press();
        Assert.Contains("Showering", pod.RoomGrid(2).Classes);
        // Back at position 0 of the order, Previous is disabled because previous > 0 is false.
        Assert.False(previous.IsEnabled);
    }

    [AvaloniaFact]
    public void PodSettings_ChangeARoomsNameAndTime_AndResetBringsTheDefaultsBack()
    {
        var pod = TestApp.Start().Pod(1);
        // Opens the pod's settings flyout and presses its first entry, which shows the settings
        // panel.
        pod.Find<Button>("PodSettingsBtn").Flyout!.ShowAt(pod.Find<Button>("PodSettingsBtn"));
        ((Button)((StackPanel)((Flyout)pod.Find<Button>("PodSettingsBtn").Flyout!).Content!).Children[0]).Press();
        var settings = pod.Find<Border>("SettingsContainer");
        Assert.True(settings.IsVisible);

        var grid = pod.Find<Grid>("SettingsGrid");
        // The first text box and the first number box are room 1's name and minutes.
        grid.Children.OfType<TextBox>().First().Text = "Bath";
        grid.Children.OfType<NumericUpDown>().First().Value = 5;
        pod.Find<Button>("SettingsSaveBtn").Press();
        Assert.False(settings.IsVisible);
        Assert.Equal("Bath", pod.Room(0).Content);

        pod.Configure(0);
        pod.Find<Button>("StartTimerBtn").Press();
        pod.RunTo(0);
        // Room 1 is set to five minutes, so its countdown starts just under 05:00.
        Assert.StartsWith("04:5", pod.ViewModel.CurrentRoomRemainingTime);

        pod.Find<Button>("SettingsResetBtn").Press();
        // Reset brings back the first name room 1 received, A1 rather than Bath, and writes the
        // default of 15 into every room.
        Assert.Equal("A1", pod.ViewModel.RoomName1);
        Assert.Equal([15, 15, 15, 15, 15], pod.ViewModel.GetShowerTimes());
    }

    [AvaloniaFact]
    public void PodStats_ChartMinutesPerRoom_AndOpenWhenTheLastRoomStops()
    {
        var pod = TestApp.Start().Pod(5);
        // Pod 5 has five rooms; room 2 gets 2 minutes and is the only room picked.
        pod.ViewModel.ShowerTime2 = 2;
        pod.Configure(1);
        var chart = Assert.IsType<ChartTest>(pod.Find<ContentControl>("ChartControl").Content);
        Assert.Same(pod.ViewModel, chart.DataContext);
        // There is one series per room, in room order, named after the rooms.
        Assert.Equal(["OBS", "MP1", "MP2", "V41", "HLD"], pod.ViewModel.Series.Select(series => series.Name));

        pod.Find<Button>("StartTimerBtn").Press();
        pod.RunTo(65);
        // After 65 s, room 2 has one whole minute charted; Series[1] is room 2 because Data is
        // rebuilt in room order.
        Assert.Equal([1], ((ColumnSeries<int>)pod.ViewModel.Series[1]).Values);

        pod.Find<Button>("StopTimerBtn").Press();
        // Stopping the last room opens the info pane on the first stats tab and fills in room 2's
        // total.
        Assert.True(pod.Find<SplitView>("InfoSplitView").IsPaneOpen);
        Assert.Equal(0, pod.Find<TabControl>("PodStats").SelectedIndex);
        Assert.NotEqual("--:--", pod.ViewModel.Room2TotalTime);
    }

    [AvaloniaFact]
    public void ShowerOrderHistory_BringsTheSavedOrderBack()
    {
        var folder = TestApp.NewConfigFolder();
        // A saved order of rooms 2, 0, 1 for pod 1, written before start so the settings store
        // reads it.
        File.WriteAllText(TestApp.SettingsFile(folder, "shared.json"), """{ "Pod1ShowerOrder": "2,0,1" }""");
        var pod = TestApp.Start(folder).Pod(1);
        var history = pod.Find<Button>("ShowerOrderHistoryBtn");
        Assert.True(history.IsVisible);
        // A start without this folder has no saved order, so the history button is hidden.
        Assert.False(TestApp.Start().Pod(1).Find<Button>("ShowerOrderHistoryBtn").IsVisible);

        // The history button picks rooms 2, 0 and 1 as clicks would; saving then starts the order
        // at room 2.
        history.Press();
        pod.Find<Button>("PodSaveBtn").Press();

        Assert.Equal([2, 0, 1], pod.ViewModel._showerOrder);
        Assert.Contains("Showering", pod.RoomGrid(2).Classes);
    }

    [AvaloniaFact]
    public void RoomsInShowerOrder_RearrangeConfiguredPods_AndBack()
    {
        var window = TestApp.Start();
        var pod = window.Pod(1);
        pod.Configure(2, 0);
        var toggle = window.Find<ToggleButton>("ShowRoomsInOrderBtn");

        // Pod 1's order [2, 0] plus the unpicked rooms 1 and 3 fills the slots as 2, 0, 1, 3, so
        // rooms 0 to 3 land in columns 1, 2, 0, 3; pod 2 is not configured and keeps its index
        // order.
        toggle.Press();
        Assert.Equal([1, 2, 0, 3], Enumerable.Range(0, 4).Select(room => Grid.GetColumn(pod.RoomGrid(room))));
        Assert.Equal([0, 1, 2, 3], Enumerable.Range(0, 4).Select(room => Grid.GetColumn(window.Pod(2).RoomGrid(room))));

        // Turning the toggle off puts every room back in the column of its index.
        toggle.Press();
        Assert.Equal([0, 1, 2, 3], Enumerable.Range(0, 4).Select(room => Grid.GetColumn(pod.RoomGrid(room))));
    }

    [AvaloniaFact]
    public void AtTheSmallestWindow_EveryRoomAndTheTimesFitTheirPod()
    {
        var window = TestApp.Start();
        // The smallest size the window allows; the pump lets layout run before bounds are read.
        window.Width = window.MinWidth;
        window.Height = window.MinHeight;
        TestApp.Pump(TimeSpan.FromMilliseconds(300));

        foreach (var pod in new[] { window.Pod(1), window.Pod(5) })
        {
            // The last child of the panel holding the Previous button stands for the row of times.
            var times = (StackPanel)pod.Find<Button>("PreviousRoomBtn").Parent!;
            Control[] parts = [.. Enumerable.Range(0, pod.ViewModel.IsFiveRooms ? 5 : 4).Select(pod.RoomGrid),
                times.Children[^1], pod.Find<ToggleButton>("ToggleShowerDoneBtn")];
            // Each part's bottom-right corner, translated into pod coordinates, must lie inside
            // the pod.
            Assert.All(parts, part => Assert.True(new Rect(pod.Bounds.Size).Contains(
                part.TranslatePoint(new Point(part.Bounds.Width, part.Bounds.Height), pod)!.Value)));
        }
    }

    [AvaloniaFact]
    public void DraggingAPod_OntoAnotherDropZone_SwapsTheirPlaces()
    {
        var window = TestApp.Start();
        var alpha = (Grid)window.Find<Grid>("PodContentGrid").Children[0];
        var other = (Grid)window.Find<Grid>("PodContentGrid").Children[4];
        // The point 200, 150 inside a drop zone, translated into window coordinates for the
        // simulated mouse.
        Point Centre(string zone) => window.Find<ContentControl>(zone).TranslatePoint(new Point(200, 150), window)!.Value;

        window.MouseDown(Centre("Pod1Content"), MouseButton.Left);
        window.MouseMove(Centre("Pod5Content"));
        window.MouseUp(Centre("Pod5Content"), MouseButton.Left);
        TestApp.Pump(TimeSpan.FromMilliseconds(50));

        // The cells trade Column, Row and RowSpan: Alpha's cell takes column 2, row 0, span 2, and
        // the Other pod's cell takes Alpha's 0, 0, 1.
        Assert.Equal([2, 0, 2], new[] { Grid.GetColumn(alpha), Grid.GetRow(alpha), Grid.GetRowSpan(alpha) });
        Assert.Equal([0, 0, 1], new[] { Grid.GetColumn(other), Grid.GetRow(other), Grid.GetRowSpan(other) });
        // Only the cells moved, so pod 1 is still Alpha.
        Assert.Equal("Alpha", window.Pod(1).ViewModel.PodName);
    }
}
