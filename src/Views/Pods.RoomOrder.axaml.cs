using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ShowerManagerv3.ViewModels;

namespace ShowerManagerv3.Views;

public partial class Pods
{
    /// <summary>
    /// Seconds that Add time gives the running room.
    /// </summary>
    private const int AddedTimeSeconds = 60;

    public bool IsNotFullWidth => ViewModel?.IsNotFullWidth ?? false;

    public bool IsShowerTimerActive => ShowerTimer?.IsEnabled == true;

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        ViewModel = DataContext as PodsViewModel;
        // The layout reads the pod's bounds, which are known once it has been laid out.
        Dispatcher.UIThread.Post(ApplyViewModelDrivenLayout, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Shows the rooms in shower order: the chosen rooms first, in their order, then the others.
    /// </summary>
    private void RearrangeRooms()
    {
        var rooms = RoomGridContainer.Children.OfType<Grid>().Take(ViewModel.IsFiveRooms ? 5 : 4).ToList();
        var order = _showerOrder.Concat(Enumerable.Range(0, rooms.Count).Except(_showerOrder)).ToList();
        for (var slot = 0; slot < order.Count; slot++)
            Grid.SetColumn(rooms[order[slot]], slot);
    }

    private Task ResetRoomsVisualOrder()
    {
        var rooms = RoomGridContainer.Children.OfType<Grid>().ToList();
        for (var i = 0; i < rooms.Count; i++)
            Grid.SetColumn(rooms[i], i);
        return Task.CompletedTask;
    }

    private void PreviousRoomBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        var previous = GetPrevious(_currentRoom);
        if (previous < 0)
            return;

        StopTimer();
        ResetProgressCircle();
        ClearShoweringClasses();

        _currentRoom = _showerOrder[previous];
        ClearCurrentTextBindings();
        if (RoomGridContainer.Children[_currentRoom] is Grid grid)
        {
            grid.Classes.Remove("Showered");
            grid.Classes.Add("Active");
            grid.Classes.Add("Showering");
        }

        NextRoomBtn.IsEnabled = true;
        PreviousRoomBtn.IsEnabled = previous > 0;
    }

    private void RestartTimerBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        StopTimer();
        StartTimer();
    }

    private void AddTimeBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        _showerTime += AddedTimeSeconds;
        _endTime = _endTime.AddSeconds(AddedTimeSeconds);
    }

    /// <summary>
    /// Picks the rooms of the pod's saved order (room indexes, "2,0,1") as if clicked in that order.
    /// </summary>
    private void ShowerOrderHistoryBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        foreach (var room in ViewModel.ShowerOrderHistory!.Split(',').Select(int.Parse))
        {
            if (RoomGridContainer.Children[room] is not Grid { Children: [ToggleButton { IsChecked: false } toggle, ..] })
                continue;
            toggle.IsChecked = true;
            RoomToggleBtn(toggle, e);
        }
    }
}
