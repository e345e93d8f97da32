/*
 * Runs the shower timer for a pod of five room slots. StartTimer reads the current room's minutes
 * and starts a 250 ms DispatcherTimer. Each tick turns elapsed time into a percentage, raises
 * three warning stages (blinking buttons, an MP3 announcement, mini icons) and pushes time strings
 * and chart minutes into the view model. StopTimer and NextRoomBtn_OnClick tear that state down,
 * and the next-room handler moves _currentRoom along _showerOrder. ShowerTimer doubles as the
 * "running" flag: StartTimer does nothing while it is set, and StopShowerTimer or the next-room
 * handler must null it before a new run can start.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ShowerManagerv3.ViewModels;








namespace ShowerManagerv3.Views;

public partial class Pods : UserControl, INotifyPropertyChanged
{

    /// <summary>
    /// Returns the position at which room x first appears in _showerOrder, or -1 if no position up
    /// to _hasShowered.Length holds it.
    /// </summary>
    private int GetPositionInOrder(int x)
    {
        for (var i = 0; i < _hasShowered.Length; i++)
        {
            if (_showerOrder[i] != x) continue;
            return i;
        }

        return -1;
    }

    /// <summary>
    /// Scans _showerOrder from the end and returns the position just before the last occurrence of
    /// x. With order [2,0,1] and x = 0 it returns 0. If x is first or absent, it returns -1.
    /// </summary>
    private int GetPrevious(int x)
    {
        for (var i = _showerOrder.Length - 1; i >= 0 ; i--)
        {
            if (_showerOrder[i] != x) continue;
            return i - 1;
        }

        return -1;
    }

    /// <summary>
    /// Closes the pod flyout so the settings panel is not hidden behind it, then flips the panel's
    /// visibility.
    /// </summary>
    private void OpenSettingsBtn_OnClick(object sender, RoutedEventArgs e)
    {
        PodSettingsBtn?.Flyout?.Hide();
        SettingsContainer.IsVisible = !SettingsContainer.IsVisible;
    }

    private void ToggleInfoBtn_OnClick(object sender, RoutedEventArgs e)
    {
        // The stats tab index comes from the sender's CommandParameter, which works for both
        // Button and MenuItem senders; a missing or non-numeric parameter falls back to tab 0.
        var result = sender is Button button
            ? int.TryParse(button.CommandParameter?.ToString(), out var commandId) ? commandId : 0
            : sender is MenuItem menuItem
                ? int.TryParse(menuItem.CommandParameter?.ToString(), out var commandId2) ? commandId2 : 0
                : 0;

        if (PodSettingsBtn.Flyout is Flyout { IsOpen: true } flyout) flyout.Hide();

        // The tab is selected before the pane is toggled, so opening the pane shows the requested
        // tab, and a second click closes it again.
        PodStats.SelectedIndex = result;
        InfoSplitView.IsPaneOpen = !InfoSplitView.IsPaneOpen;
    }

    private void SetShowerTimerRunning(bool isRunning)
    {
        if (ViewModel != null)
            ViewModel.IsShowerTimerRunning = isRunning;
        // IsShowerTimerActive is not set here; raising its change makes bindings re-read it after
        // the view model flag changes.
        OnPropertyChanged(nameof(IsShowerTimerActive));
    }

    private void StartTimerBtn_OnClick(object sender, RoutedEventArgs e) => StartTimer();



    private void StartTimer()
    {
        // A non-null ShowerTimer means a run is already active, so a second start is ignored
        // instead of stacking timers.
        if (ShowerTimer != null)
            return;

        StartTimerBtn.IsVisible = false;
        RestartTimerBtn.IsVisible = true;
        AddTimeBtn.IsEnabled = true;
        _startTime = DateTime.Now;
        _showerTimes = GetShowerTimes();
        // Minutes from settings become seconds, so a setting of 15 gives _showerTime = 900. The
        // room's entry must be non-null, or .Value throws.
        _showerTime = (_showerTimes[_currentRoom] * 60).Value;
        _endTime = _startTime.AddSeconds(_showerTime);

        // The 250 ms interval only sets how often the display refreshes; progress is always
        // measured against _startTime, so late ticks do not drift the time.
        ShowerTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        ShowerTimer.Tick += ShowerTimerTick;
        ShowerTimer.Start();
        SetShowerTimerRunning(true);

        FirstWarningBtn.IsEnabled = true;
        SecondWarningBtn.IsEnabled = true;
        ThirdWarningBtn.IsEnabled = true;
        ToggleShowerDoneBtn.IsEnabled = true;


        // Clears the stage flags from any previous run so the tick handler can raise all three
        // warnings again.
        ResetWarningVariables();

        // Room bindings are numbered from 1 while _currentRoom is zero-based. "hh" is the 12-hour
        // clock hour.
        UpdateStartTimeBindings(_currentRoom + 1, _startTime.ToString("hh:mm"));

        StopTimerBtn.IsEnabled = true;

        // RoomGridContainer's children are indexed by room number, the same index used for
        // _roomNames and _showerTimes.
        if (RoomGridContainer.Children[_currentRoom] is Grid grid)
        {
            grid.Classes.Add("Showering");
        }
    }


    private void ResetWarningVariables()
    {
        _firstWarningGiven = false;
        _secondWarningGiven = false;
        _thirdWarningGiven = false;
    }


    /// <summary>
    /// Runs on the UI thread for each timer tick. It derives progress, fires at most one warning
    /// stage per tick, updates the chart, then picks one of three display modes by floored
    /// percentage.
    /// </summary>
    private void ShowerTimerTick(object sender, EventArgs e)
    {
        if (ShowerTimer is null)
            return;

        // Example: with _showerTime 900 and 300 s elapsed, percentage is 33.33, floorPercentage is
        // 33 and sweepAngle is 120 degrees.
        var elapsedSeconds = (DateTime.Now - _startTime).TotalSeconds;
        var percentage = elapsedSeconds / _showerTime * 100;
        var floorPercentage = Math.Floor(elapsedSeconds / _showerTime * 100);
        var sweepAngle = percentage * 3.6;

        var remainingTimeText = (_endTime - DateTime.Now).ToString(@"mm\:ss");
        // Subtracting a second from the start adds one second to elapsed time, so the first tick
        // shows 00:01 rather than 00:00.
        var elapsedTime = DateTime.Now - _startTime.AddSeconds(-1);
        var elapsedTimeText = elapsedTime.ToString(@"mm\:ss");


        switch (percentage)
        {
            /* 5 Minute Warning - One Third of Shower Time */
            case >= 0 and < 33.25:
                // Below a third of the time nothing fires. The later cases are tried in order, so
                // a tick past 66.6% with no stage given still matches the first-stage case first;
                // the stages therefore always fire in order, one per tick.
                break;

            // The blink timer is only created at this first stage; the later stages rely on it
            // already running.
            case >= 33.25 when _firstWarningGiven is false && _secondWarningGiven is false && _thirdWarningGiven is false:
            {
                _firstWarningGiven = true;
                StartWarningIconAnimation();

                // When the shower is marked done, the stage is shown as done without blinking or
                // sound.
                if (_showerDone is false)
                {
                    FirstWarningBtn.Classes.Add("Active");
                    _blinkFirst = true;
                    var roomName = _roomNames[_currentRoom];
                    PlayNotification(warningStage: 1, roomName: roomName);
                    ActivateMiniWarningIcons(_currentRoom, 0);
                }
                else
                {
                    StopWarningTimer(1);
                }
                break;
            }

            /* 10 Minute Warning - 2 Thirds of Shower Time */
            case >= 66.6 when _secondWarningGiven is false && _thirdWarningGiven is false:
            {
                // Second stage, at two thirds of the time. It needs the third stage not yet given,
                // so it cannot fire after the out-of-time stage.
                _secondWarningGiven = true;

                if (_showerDone is false)
                {
                    SecondWarningBtn.Classes.Add("Active");
                    _blinkSecond = true;
                    var roomName = _roomNames[_currentRoom];
                    PlayNotification(warningStage: 2, roomName: roomName);
                    ActivateMiniWarningIcons(_currentRoom, 1);
                }
                else
                {
                    StopWarningTimer(2);
                }
                break;
            }

            /* 15 Minute Warning - Shower Time */
            case >= 100 when _thirdWarningGiven is false:
            {
                // Out-of-time stage. It sets all three flags so no earlier case can match again,
                // and marks the first two buttons done even if they were skipped.
                _thirdWarningGiven = true;
                _firstWarningGiven = true;
                _secondWarningGiven = true;
                FirstWarningBtn.Classes.Add("Done");
                SecondWarningBtn.Classes.Add("Done");
                ThirdWarningBtn.Classes.Add("Active");
                _blinkThird = true;
                var roomName = _roomNames[_currentRoom];
                PlayNotification(warningStage: 3, roomName: roomName);
                ActivateMiniWarningIcons(_currentRoom, 2);
                break;
            }
        }


        // The chart is updated every tick, while the text bindings below are updated only in some
        // of the branches.
        UpdateChartData(elapsedTime);

        // floorPercentage is exactly 100 only while elapsed time is between 100% and 101% of
        // _showerTime. For 900 s that is a 9 s window, in which the out-of-time display is
        // re-applied each tick.
        if (floorPercentage == 100)
        {
            StopAllWarnings();
            
            /* Disable Add Time button and Toggle Shower Done button */
            AddTimeBtn.IsEnabled = false;
            ToggleShowerDoneBtn.IsEnabled = false;
                    /* Change percentage text to OOT - Out of Time*/
            PercentageText.Text = "OOT";
            /* Change progress circle to 100% progress */
            ProgressCircleForeground.SweepAngle = 360;
            /* Add Done class to progress circle to fade it out */
            ProgressCircleForeground.Classes.Add("Done");
            /* Blink the progress circle until the timer is stopped */
            if (_blinkProgressCircle is false) BlinkProgressCircle();
            
            
        }
        else if (floorPercentage <= 100)
        {
            // Reached only below 100%, since exactly 100 is taken by the branch above.
            UpdateElapsedAndRemainingTimeBindings(_currentRoom + 1, elapsedTimeText, remainingTimeText);
            ProgressCircleForeground.SweepAngle = sweepAngle;
            PercentageText.Text = $"{floorPercentage}%";
        }
        else
        {
            // Past 101% only the elapsed time keeps counting; the remaining time and the circle
            // stay as they were last set.
            UpdateElapsedTimeBindings(_currentRoom + 1, elapsedTimeText);
        }
    }

    private void UpdateChartData(TimeSpan elapsedTime)
    {
        if (ViewModel is null)
            return;

        // The value is whole minutes of elapsed time. The chart is only reassigned when the minute
        // changes, which avoids raising a change every tick.
        var minutes = (int)elapsedTime.TotalMinutes;
        // Each room slot has its own chart series. Indexing [0] requires each series to already
        // hold one value. Example: 2:30 elapsed gives minutes = 2.
        switch (_currentRoom)
        {
            case 0 when ViewModel.ChartTime1[0] != minutes:
                ViewModel.ChartTime1 = [minutes];
                break;

            case 1 when ViewModel.ChartTime2[0] != minutes:
                ViewModel.ChartTime2 = [minutes];
                break;

            case 2 when ViewModel.ChartTime3[0] != minutes:
                ViewModel.ChartTime3 = [minutes];
                break;

            case 3 when ViewModel.ChartTime4[0] != minutes:
                ViewModel.ChartTime4 = [minutes];
                break;

            case 4 when ViewModel.ChartTime5[0] != minutes:
                ViewModel.ChartTime5 = [minutes];
                break;
        }
    }

    /// <summary>
    /// Maps the stage to a clip name and plays it through the host window. Stages other than 1 to 3
    /// throw.
    /// </summary>
    private void PlayNotification(int warningStage, string? roomName = null)
    {
        var podName = ViewModel?.PodName;

        var warning = warningStage switch
        {
            1 => "5minutewarning",
            2 => "10minutewarning",
            3 => "outoftime",
            _ => throw new ArgumentOutOfRangeException(nameof(warningStage), warningStage, null)
        };

        // For the four named pods the clip path uses only the pod name. For "Other" it also needs
        // the room name, upper-cased, so roomName must be given. Any other pod name plays nothing.
        if (podName == "Alpha"   ||
            podName == "Bravo"   ||
            podName == "Charlie" ||
            podName == "Delta")
        {
            HostWindow?.PlayMp3($@"tts\female\type1\{podName}\{warning}.mp3");
        }
        else if (podName == "Other")
        {
            HostWindow?.PlayMp3($@"tts\female\type1\{podName}\{roomName!.ToUpper()}\{warning}.mp3");
        }
    }

    /// <summary>
    /// The order is the room slot (0 to 4) and the stage is the child index (0 to 2) inside that
    /// slot's mini warning container.
    /// </summary>
    private void ActivateMiniWarningIcons(int order, int stage)
    {
        var container = order switch
        {
            0 => MiniWarningContainer1,
            1 => MiniWarningContainer2,
            2 => MiniWarningContainer3,
            3 => MiniWarningContainer4,
            4 => MiniWarningContainer5,
            _ => null
        };

        // A slot outside 0 to 4 gives a null container, so callers must pass a valid room index.
        if (container!.Children[stage] is not Border border)
            return;

        border.Classes.Add("Active");
    }



    /// <summary>
    /// Fades the circle out and in four times over about four seconds and ends fully visible.
    /// Exceptions are swallowed because an async void method has no caller to report them to.
    /// </summary>
    private async void BlinkProgressCircle()
    {
        try
        {
            // The flag stays true after the sequence ends and is cleared only by StopTimer, so the
            // blink runs once per timer run.
            _blinkProgressCircle = true;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 0;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 1;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 0;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 1;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 0;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 1;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 0;
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            ProgressCircleForeground.Opacity = 1;
        }
        catch
        {
            // ignored
        }
    }

    private void ResetWarningIcons()
    {
        /* Stop warning animation */
        _warningBlinkTimer?.Stop();
        // Nulling the timer lets StartWarningIconAnimation create a fresh one. StopAllWarnings
        // only stops it, and a stopped but non-null timer would block a restart.
        _warningBlinkTimer = null;

        /* Clear and reset warning button classes */
        FirstWarningBtn.Classes.Clear();
        // Clearing removes every class, including each button's base style class, so that class is
        // added back right away.
        FirstWarningBtn.Classes.Add("First");
        SecondWarningBtn.Classes.Clear();
        SecondWarningBtn.Classes.Add("Second");
        ThirdWarningBtn.Classes.Clear();
        ThirdWarningBtn.Classes.Add("Third");

        /* Disable warning buttons */
        FirstWarningBtn.IsEnabled = false;
        SecondWarningBtn.IsEnabled = false;
        ThirdWarningBtn.IsEnabled = false;
    }

    private void ResetPercentageText()
    {
        PercentageText.Text = "Idle";
    }

    /// <summary>
    /// Stops the blinking but keeps the buttons' current classes and the timer instance.
    /// </summary>
    private void StopAllWarnings()
    {
        _warningBlinkTimer?.Stop();
        _blinkFirst = false;
        _blinkSecond = false;
        _blinkThird = false;
    }

    /// <summary>
    /// Creates the shared blink timer once; later calls do nothing while it exists.
    /// </summary>
    private void StartWarningIconAnimation()
    {
        if (_warningBlinkTimer != null)
            return;

        _warningBlinkTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };

        _warningBlinkTimer.Tick += (_, _) =>
        {
            // A single phase flag is flipped per tick and applied to every blinking button, so all
            // active warnings blink in step.
            _blinkOn = !_blinkOn;

            if (_blinkFirst)
                ToggleWarningButton(FirstWarningBtn);

            if (_blinkSecond)
                ToggleWarningButton(SecondWarningBtn);

            if (_blinkThird)
                ToggleWarningButton(ThirdWarningBtn);
        };


        _warningBlinkTimer.Start();
    }

    private void ToggleWarningButton(Button warningBtn)
    {
        if (_blinkOn)
        {
            warningBtn.Classes.Add("Active");
        }
        else
        {
            warningBtn.Classes.Remove("Active");
        }
    }

    /// <summary>
    /// Ends one stage's blinking and marks its button done. Values other than 1 to 3 change
    /// nothing.
    /// </summary>
    private void StopWarningTimer(int warning)
    {
        Button? btn = null;
        switch (warning)
        {
            case 1:
                _blinkFirst = false;
                btn = FirstWarningBtn;
                break;
            case 2:
                _blinkSecond = false;
                btn = SecondWarningBtn;
                break;
            case 3:
                _blinkThird = false;
                btn = ThirdWarningBtn;
                break;
        }

        // The blink flag is cleared before the class swap, so the next blink tick cannot add
        // Active back.
        if (btn == null) return;

        btn.Classes.Remove("Active");
        btn.Classes.Add("Done");
    }

    /// <summary>
    /// The order is 1-based. Values outside 1 to 5 only update the current-room start time.
    /// </summary>
    private void UpdateStartTimeBindings(int order, string startTime)
    {
        if (ViewModel is null)
            return;
        
        switch (order)
        {
            case 1:  ViewModel.Room1StartTime = startTime; break;
            case 2:  ViewModel.Room2StartTime = startTime; break;
            case 3:  ViewModel.Room3StartTime = startTime; break;
            case 4:  ViewModel.Room4StartTime = startTime; break;
            case 5:  ViewModel.Room5StartTime = startTime; break;
        }

        ViewModel.CurrentRoomStartTime = startTime;
    }

    private void UpdateEndTimeBindings(int order, string endTime)
    {
        if (ViewModel is null)
            return;

        switch (order)
        {
            case 1:  ViewModel.Room1EndTime = endTime; break;
            case 2:  ViewModel.Room2EndTime = endTime; break;
            case 3:  ViewModel.Room3EndTime = endTime; break;
            case 4:  ViewModel.Room4EndTime = endTime; break;
            case 5:  ViewModel.Room5EndTime = endTime; break;
        }

        ViewModel.CurrentRoomEndTime = endTime;
    }

    /// <summary>
    /// Writes both strings to the numbered room slot and mirrors them to the current-room fields
    /// used by the main display.
    /// </summary>
    private void UpdateElapsedAndRemainingTimeBindings(int order, string elapsedTime, string remainingTime)
    {
        if (ViewModel is null)
            return;

        switch (order)
        {
            case 1: 
                ViewModel.Room1TotalTime = elapsedTime;
                ViewModel.Room1RemainingTime = remainingTime;
                break;
            case 2: 
                ViewModel.Room2TotalTime = elapsedTime;
                ViewModel.Room2RemainingTime = remainingTime;
                break;
            case 3: 
                ViewModel.Room3TotalTime = elapsedTime;
                ViewModel.Room3RemainingTime = remainingTime;
                break;
            case 4: 
                ViewModel.Room4TotalTime = elapsedTime;
                ViewModel.Room4RemainingTime = remainingTime;
                break;
            case 5: 
                ViewModel.Room5TotalTime = elapsedTime;
                ViewModel.Room5RemainingTime = remainingTime;
                break;
        }

        ViewModel.CurrentRoomTotalTime = elapsedTime;
        ViewModel.CurrentRoomRemainingTime = remainingTime;
    }

    /// <summary>
    /// Used once the run is past 101%, when the remaining time is no longer updated.
    /// </summary>
    private void UpdateElapsedTimeBindings(int order, string elapsedTime)
    {
        if (ViewModel is null)
            return;

        switch (order)
        {
            case 1:  ViewModel.Room1TotalTime = elapsedTime; break;
            case 2:  ViewModel.Room2TotalTime = elapsedTime; break;
            case 3:  ViewModel.Room3TotalTime = elapsedTime; break;
            case 4:  ViewModel.Room4TotalTime = elapsedTime; break;
            case 5:  ViewModel.Room5TotalTime = elapsedTime; break;
        }

        ViewModel.CurrentRoomTotalTime = elapsedTime;
    }


    /// <summary>
    /// Clears the current room's times and those of rooms 1 to 5.
    /// </summary>
    private void ResetAllTimeBindings()
    {
        // "--:--" is the placeholder also written by ClearCurrentTextBindings.
        if (ViewModel is null)
            return;

        ViewModel.CurrentRoomStartTime     = "--:--";
        ViewModel.CurrentRoomTotalTime     = "--:--";
        ViewModel.CurrentRoomRemainingTime = "--:--";
        ViewModel.CurrentRoomEndTime       = "--:--";

        ViewModel.Room1StartTime     = "--:--";
        ViewModel.Room1TotalTime     = "--:--";
        ViewModel.Room1RemainingTime = "--:--";
        ViewModel.Room1EndTime       = "--:--";

        ViewModel.Room2StartTime     = "--:--";
        ViewModel.Room2TotalTime     = "--:--";
        ViewModel.Room2RemainingTime = "--:--";
        ViewModel.Room2EndTime       = "--:--";

        ViewModel.Room3StartTime     = "--:--";
        ViewModel.Room3TotalTime     = "--:--";
        ViewModel.Room3RemainingTime = "--:--";
        ViewModel.Room3EndTime       = "--:--";

        ViewModel.Room4StartTime     = "--:--";
        ViewModel.Room4TotalTime     = "--:--";
        ViewModel.Room4RemainingTime = "--:--";
        ViewModel.Room4EndTime       = "--:--";

        ViewModel.Room5StartTime     = "--:--";
        ViewModel.Room5TotalTime     = "--:--";
        ViewModel.Room5RemainingTime = "--:--";
        ViewModel.Room5EndTime       = "--:--";
    }


    /// <summary>
    /// Ends the current room, stamps its end time and marks its grid Showered. It then uses the
    /// room's position in _showerOrder to choose the next room and resets the timer UI for it.
    /// </summary>
    private void NextRoomBtn_OnClick(object sender, RoutedEventArgs e)
    {
        if (PreviousRoomBtn.IsEnabled is false)
            PreviousRoomBtn.IsEnabled = true;
        var time = DateTime.Now;

        /* Reset restart btn and enable start btn */
        RestartTimerBtn.IsVisible = false;
        StartTimerBtn.IsVisible = true;

        /* Disable Add Time btn */
        AddTimeBtn.IsEnabled = false;

        /* Reset shower done button */
        _showerDone = false;
        ToggleShowerDoneBtn.IsChecked = false;

        /* Stop current shower timer */
        ShowerTimer?.Stop();
        ShowerTimer = null;
        // The end time is written before _currentRoom changes, so it goes to the room that just
        // finished.
        UpdateEndTimeBindings(_currentRoom + 1, time.ToString("hh:mm"));

        /* Remove 'Showering' class on current room */
        if (RoomGridContainer.Children[_currentRoom] is Grid currentGrid)
        {
            currentGrid.Classes.Clear();
            currentGrid.Classes.Add("RoomGrid");
            currentGrid.Classes.Add("Showered");
        }

        /* Get next room */
        var next = GetPositionInOrder(_currentRoom);

        /* If no rooms left */
        if (next == -1)
            return;

        /* Set next room to current room */
        _currentRoom = next;
        // Example: order [3,1,0,2,4] with current room 3. The position is 0, so _hasShowered[0] is
        // set, index becomes 1 and _currentRoom becomes _showerOrder[1] = 1.
        _hasShowered[next] = true;

        /* If 'Showering' class still exists, clear it */
        ClearShoweringClasses();

        /* Clear progress circle */
        ProgressCircleForeground.SweepAngle = 0;

        /* Clear progress circle percentage text */
        PercentageText.Text = "Idle";

        /* Disable shower done btn */
        ToggleShowerDoneBtn.IsEnabled = false;

        /* Remove done class in progress circle */
        ResetProgressCircle();

        /* Stop animation */
        StopAllWarnings();

        /* Reset warning icons */
        ResetWarningIcons();

        /* Clear the sweep angle of the progress circle */
        ProgressCircleForeground.SweepAngle = 0;

        // _currentRoom briefly holds a position here; the room id is read from _showerOrder[next +
        // 1] below.
        var index = next + 1;

        /* Disable next room btn */
        if (index >= _hasShowered.Length - 1)
            NextRoomBtn.IsEnabled = false;

        // The next-room button was disabled just above once index reaches the last position, which
        // keeps this lookup inside the array on later clicks.
        var roomId = _showerOrder[index];

        /* Set current room to new next show to shower */
        _currentRoom = roomId;

        // Clears only the current-room fields; the per-room slot strings keep the previous rooms'
        // results.
        ClearCurrentTextBindings();        
        /* Set the room style to showering */
        if (RoomGridContainer.Children[roomId] is Grid nextGrid)
        {
            nextGrid.Classes.Add("Showering");
        }
    }


    private void ClearCurrentTextBindings()
    {
        if (ViewModel is null) return;
        ViewModel.CurrentRoomTotalTime     = "--:--";
        ViewModel.CurrentRoomRemainingTime = "--:--";
        ViewModel.CurrentRoomStartTime     = "--:--";
        ViewModel.CurrentRoomEndTime       = "--:--";
    }

    private void ClearShoweringClasses()
    {
        foreach (var grid in RoomGridContainer.Children)
        {
            if (grid is Grid roomGrid)
            {
                roomGrid.Classes.Remove("Showering");
            }
        }
    }

    /// <summary>
    /// After stopping, opens the stats pane only if the setting is on and the stopped room is last
    /// in _showerOrder. A null order compares unequal, so the pane stays shut.
    /// </summary>
    private void StopTimerBtn_OnClick(object sender, RoutedEventArgs e)
    {
        StopTimer();

        if (ViewModel?.ShowPodStatsWhenFinished is not true)
            return;

        if (_currentRoom == _showerOrder?[^1])
        {
            InfoSplitView.IsPaneOpen = true;
        }
    }

    /// <summary>
    /// Returns the UI to idle and stamps the current room's end time. The warning stage flags are
    /// left alone; StartTimer resets them on the next run.
    /// </summary>
    private void StopTimer()
    {
        _showerDone = false;
        _blinkProgressCircle = false;
        ToggleShowerDoneBtn.IsChecked = false;

        RestartTimerBtn.IsVisible = false;
        StartTimerBtn.IsVisible = true;

        AddTimeBtn.IsEnabled = false;

        StopAllWarnings();
        ResetWarningIcons();

        // Stopping the shower timer clears ShowerTimer, which lets StartTimer run again.
        StopShowerTimer();

        var time = DateTime.Now;

        ToggleShowerDoneBtn.IsEnabled = false;

        PercentageText.Text = "Idle";
        ProgressCircleForeground.SweepAngle = 0;
        ProgressCircleForeground.Classes.Remove("Done");

        UpdateEndTimeBindings(_currentRoom + 1, time.ToString("hh:mm"));
    }


    /// <summary>
    /// Unsubscribes the tick handler before dropping the timer. The running flag is reported false
    /// even when no timer existed.
    /// </summary>
    private void StopShowerTimer()
    {
        if (ShowerTimer is null)
        {
            SetShowerTimerRunning(false);
            return;
        }

        ShowerTimer.Tick -= ShowerTimerTick;
        ShowerTimer.Stop();
        ShowerTimer = null;
        SetShowerTimerRunning(false);
    }




    /// <summary>
    /// The checked state must be non-null, or .Value throws. While it is true, stages 1 and 2 are
    /// marked done silently in the tick handler; only the first blink is cleared here.
    /// </summary>
    private void ToggleShowerDoneBtn_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not ToggleButton tb)
            return;

        _showerDone = tb.IsChecked!.Value;
        if (_showerDone)
        {
            _blinkFirst  = false;
        }
  
    }


    /// <summary>
    /// Returns the nullable minutes per room, indexed like _currentRoom. The view model must be
    /// set.
    /// </summary>
    private int?[] GetShowerTimes()
    {
        return ViewModel!.GetShowerTimes();
    }

    /// <summary>
    /// Refreshes only the cached list; a run already in progress keeps the _showerTime that
    /// StartTimer computed.
    /// </summary>
    private void SettingsSaveBtn_OnClick(object sender, RoutedEventArgs e)
    {
        _showerTimes = GetShowerTimes();
        SettingsContainer.IsVisible = false;
    }

    /// <summary>
    /// Raises the pane above sibling controls while open; closing it sends it back behind them.
    /// </summary>
    private void InfoSplitView_OnPaneOpened(object sender, RoutedEventArgs e)
    {
        InfoSplitView.ZIndex = 100;
    }

    private void InfoSplitView_OnPaneClosed(object sender, RoutedEventArgs e)
    {
        InfoSplitView.ZIndex = -1;
    }

    /// <summary>
    /// Acts only when the CommandParameter is a boxed int; any other parameter type is ignored.
    /// </summary>
    private void StopWarningTimerBtn_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { CommandParameter: int warning }) return;

        StopWarningTimer(warning);
    }

    /// <summary>
    /// Both resets are skipped when no view model is attached.
    /// </summary>
    private void SettingsResetBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        ViewModel?.ResetRoomNames();
        ViewModel?.ResetShowerTimes();
    }


    /// <summary>
    /// Caps the warning button row at two thirds of the progress circle's width; a 300 px circle
    /// gives 200 px.
    /// </summary>
    public void ResizeEvent()
    {
        WarningBtnCont.MaxWidth = ProgressCircleCont.Bounds.Width / 1.5;
    }

    private void PodHideBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        if (PodSettingsBtn.Flyout is Flyout flyout) flyout.Hide();

    // The visibility toggle only exists on a desktop main window, so other lifetimes just close
    // the flyout.
    if (Application.Current!.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
        && desktop.MainWindow is MainWindow window)
    {
        window.TogglePodVisibility(ViewModel!.PodLetter);
    }
    }
}
