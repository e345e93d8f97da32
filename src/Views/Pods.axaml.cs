/*
 * Lets the user build a shower order for one pod of rooms, save it and reset it. Clicking a room's
 * toggle stamps it with its click index in Tag and locks it. SetPodAsConfigured reads those tags
 * back from RoomGridContainer to build the shower order and per-room times, shares the order with
 * PodsViewModel and disables the toggles. ResetPod undoes that visual and array state and zeroes
 * the click counter, so picking starts again at index zero. Whether any room is selected also
 * moves a configured-pods counter on the main window's view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ShowerManagerv3.ViewModels;
using Button = Avalonia.Controls.Button;
using Grid = Avalonia.Controls.Grid;
using Path = Avalonia.Controls.Shapes.Path;

namespace ShowerManagerv3.Views;

public partial class Pods : UserControl, INotifyPropertyChanged
{
    private readonly MainWindow _mainWindow;

    private bool _blinkFirst;
    private bool _blinkOn;
    private bool _blinkProgressCircle;
    private bool _blinkSecond;
    private bool _blinkThird;
    /// <summary>
    /// Index into RoomGridContainer of the room whose toggle carries the IsFirst class, set when
    /// the pod is saved.
    /// </summary>
    private int _currentRoom;
    private DateTime _endTime;
    private bool _firstWarningGiven;
    private bool[] _hasShowered = null!;
    private bool _isAtLeastOneRoomSelected;
    public bool IsPodConfigured;
    public bool IsPodSaved;

    private Rect[] _originalRoomBounds = [];
    public bool PodHidden;

    private string[] _roomNames = null!;
    private bool _secondWarningGiven;

    private int _showerCount;
    private bool _showerDone;
    /// <summary>
    /// Maps shower position to room index; it is built in SetPodAsConfigured from the click order
    /// and emptied again by ResetPod.
    /// </summary>
    private int[] _showerOrder = null!;

    public DispatcherTimer ShowerTimer;
    public PodsViewModel ViewModel;
    private int _showerTime = 900;
    /// <summary>
    /// Shower times stored in shower order, so entry k belongs to room _showerOrder[k].
    /// </summary>
    private int?[] _showerTimes = null!;
    private DateTime _startTime;

    private bool _thirdWarningGiven;
    private DispatcherTimer _warningBlinkTimer;

    public Pods()
    {
        InitializeComponent();

        DataContextChanged += OnDataContextChanged;

        // Try to find the window with the DataContext using the helper method
        if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // Both stay null outside a classic desktop lifetime, and RoomToggleBtn checks for that
            // before using the view model.
            MainWindowDataContext = lifetime.MainWindow.DataContext as MainWindowViewModel;
            _mainWindow = lifetime.MainWindow as MainWindow;
        }

        if (Design.IsDesignMode) Background = Brushes.Black;

        Loaded += (_, _) =>
        {
            if (Design.IsDesignMode) return;

            //force ignore width-height constraints on progress container
            if (ProgressCircleCont is { MaxHeight: > 0 and < double.PositiveInfinity } && ProgressCircleCont?.Parent is Grid progressGrid)
            {
                // Moves the container's height cap onto its grid row and then lifts the cap on the
                // container, so the row limits the size and the container fills it.
                progressGrid.RowDefinitions[0].MaxHeight = ProgressCircleCont.MaxHeight;
                ProgressCircleCont.MaxHeight = double.PositiveInfinity;

                // The three column width caps are lifted only in full-width layout.
                if (progressGrid.ColumnDefinitions[0].MaxWidth > 0 && !IsNotFullWidth)
                {
                    progressGrid.ColumnDefinitions[0].MaxWidth = double.PositiveInfinity;
                    progressGrid.ColumnDefinitions[1].MaxWidth = double.PositiveInfinity;
                    progressGrid.ColumnDefinitions[2].MaxWidth = double.PositiveInfinity;
                }
            }

            //update margin on percentage text on 5 rooms
            if (ViewModel is { IsFiveRooms: true, IsNotFullWidth: false })
            {
                // In five-room full-width layout the percentage text gets 10 extra units of right
                // margin.
                PercentageText?.Margin = PercentageText.Margin + new Thickness(0, 0, 10, 0);
            }
        };
    }

    public MainWindow HostWindow { get; init; }
    private MainWindowViewModel MainWindowDataContext { get; }

    public bool IsAtLeastOneRoomSelected
    {
        get => _isAtLeastOneRoomSelected;
        private set
        {
            // Returning on an unchanged value keeps the shared counter from being counted twice
            // for one pod.
            if (_isAtLeastOneRoomSelected == value)
                return;
            _isAtLeastOneRoomSelected = value;
            // Each pod adds one to PodsConfiguredCount when its first room is selected and removes
            // one when it has none, so the counter tracks how many pods have a selection.
            MainWindowDataContext.PodsConfiguredCount =
                _isAtLeastOneRoomSelected ? MainWindowDataContext.PodsConfiguredCount + 1 : MainWindowDataContext.PodsConfiguredCount - 1;
            OnPropertyChanged();
        }
    }

    private PodsViewModel? vm => DataContext as PodsViewModel;
    private bool? ShowRoomsInOrderOfShower => vm?.ShowRoomsInOrderOfShower;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ApplyViewModelDrivenLayout()
    {
        if (ViewModel == null)
        {
            return;
        }

        // The pane opens to the current rendered height of its background, so the result depends
        // on layout having already run.
        InfoSplitView.OpenPaneLength = InfoSplitViewBg.Bounds.Height;

        ChartControl.Content = new ChartTest { DataContext = ViewModel };

        if (ViewModel.IsFiveRooms)
        {
            // Five-room mode rebuilds the settings grid as seven equal star rows, and the save and
            // reset buttons go in the last row, index 6.
            SettingsGrid.RowDefinitions.Clear();
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            SettingsGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));

            SettingsSaveBtn.SetValue(Grid.RowProperty, 6);
            SettingsResetBtn.SetValue(Grid.RowProperty, 6);
        }
    }

    private void RoomToggleBtn(object? sender, RoutedEventArgs e)
    {
        if (MainWindowDataContext is not null)
            MainWindowDataContext.IsStartBtnEnabled = true;

        // Counts checked toggles over every grid in the container, so the clicked toggle counts
        // too if it is already checked.
        var checkedToggles = 0;

        //check how many are already on
        foreach (var grid in RoomGridContainer.Children.OfType<Grid>())
            if (grid.Children[0] is ToggleButton toggleButton && toggleButton.IsChecked == true)
                checkedToggles++;

        // The save and reset buttons and the selection flag follow whether at least one room is
        // checked.
        IsPodConfigured = checkedToggles > 0;
        PodSaveBtn.IsEnabled = checkedToggles > 0;
        PodResetBtn.IsEnabled = checkedToggles > 0;
        IsAtLeastOneRoomSelected = checkedToggles > 0;

        if (sender is not ToggleButton button) return;

        //if is first to be turned on
        if (checkedToggles == 1)
            button.Classes.Add("IsFirst");

        // Tag holds the click position: picking rooms 2, 0 and 3 in that order gives tags 0, 1 and
        // 2, which later become _showerOrder = [2, 0, 3].
        button.Tag = _showerCount++;
        // Once picked, a toggle can't be clicked again, so its place in the order stays fixed
        // until a reset.
        button.IsHitTestVisible = false;
    }

    private void PodSaveBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        SetPodAsConfigured();
    }

    private async void PodResetBtn_OnClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Catching here stops a failed reset from leaving the async void handler, and the
            // message is only written to the console.
            await ResetPod();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void ResetProgressCircle()
    {
        ProgressCircleForeground.Classes.Remove("Done");
        ProgressCircleForeground.SweepAngle = 0;
        // Clearing every class also removes any other state class the circle had.
        ProgressCircleForeground.Classes.Clear();
    }

    public async Task ToggleShowRoomsInOrderOfShower()
    {
        if (!IsPodConfigured || _showerOrder == null || _showerOrder.Length == 0) return;

        if (ShowRoomsInOrderOfShower == true)
        {
            // RearrangeRooms is called once for each room in the shower order.
            for (var i = 0; i < _showerOrder.Length; i++) RearrangeRooms();
        }
        else
        {
            await ResetRoomsVisualOrder();
        }
    }

    public async Task ResetPod()
    {
        // A null view model counts as false, so the visual order is restored only when the option
        // is on.
        if (ShowRoomsInOrderOfShower ?? false) await ResetRoomsVisualOrder();


        PodSettingsBtn?.Flyout?.Hide();
        StopShowerTimer();
        _showerOrder = null!;
        IsPodConfigured = false;
        RestartTimerBtn.IsVisible = false;
        StartTimerBtn.IsVisible = true;
        NextRoomBtn.IsEnabled = false;
        PreviousRoomBtn.IsEnabled = false;

        IsPodSaved = false;

        //show history button if there's any history
        var podsVm = DataContext as PodsViewModel;
        var isThereAnyHistory = podsVm is not null && !string.IsNullOrEmpty(podsVm.ShowerOrderHistory);

        ShowerOrderHistoryBtn.IsVisible = isThereAnyHistory;


        //reset button grids
        var count = vm.IsFiveRooms
            ? RoomGridContainer.Children.Count //5 rooms mode
            : RoomGridContainer.Children.Count - 1; //standard 4 room mode

        for (var i = 0; i < count; i++)
        {
            if (RoomGridContainer.Children[i] is not Grid roomGrid)
                continue;

            if (roomGrid.Children[0] is not ToggleButton toggleButton)
                continue;

            roomGrid.Classes.Remove("Active");
            roomGrid.Classes.Remove("Showering");
            roomGrid.Classes.Remove("Inactive");
            roomGrid.Classes.Remove("Showered");

            //without bindings
            roomGrid.ClearValue(OpacityProperty);

            toggleButton.Classes.Remove("IsFirst");


            // Removing the tag and resetting the counter below lets the next round of clicks
            // number from zero again.
            toggleButton.Tag = null;
            toggleButton.IsHitTestVisible = true;
            toggleButton.IsChecked = false;
            toggleButton.IsEnabled = true;

            //without bindings
            toggleButton.ClearValue(OpacityProperty);

            // The third child of a room grid holds the warning indicators, and each one is
            // deactivated.
            if (roomGrid.Children[2] is Grid warningContainer)
                foreach (var child in warningContainer.Children)
                    child.Classes.Remove("Active");
        }

        ResetAllTimeBindings();

        ResetPercentageText();
        ResetWarningVariables();
        ClearShoweringClasses();
        ResetWarningIcons();
        ResetProgressCircle();
        _showerCount = 0;
        _showerOrder = [];
        _hasShowered = [];
        ViewModel?._showerOrder = [];
        PodSaveBtn.IsEnabled = false;
        PodResetBtn.IsEnabled = false;
        ViewModel.IsPodConfigured = false;
        IsAtLeastOneRoomSelected = false;
    }

    public void SetPodAsConfigured()
    {
        PodSettingsBtn?.Flyout?.Hide();
        IsPodConfigured = true;
        IsPodSaved = true;

        //hide button -> will need to update on load
        ShowerOrderHistoryBtn.IsVisible = false;

        var activeRooms = 0;

        //the last one is ShowerOrder button
        var count = ViewModel.IsFiveRooms ? 5 : 4;

        _roomNames = ViewModel.GetRoomNames();

        for (var i = 0; i < count; i++)
        {
            if (RoomGridContainer.Children[i] is not Grid grid)
                continue;

            if (grid.Children[0] is not ToggleButton toggleButton)
                continue;

            if (toggleButton.IsChecked == false)
            {
                // Unchecked rooms are marked Inactive and are not counted.
                grid.Classes.Add("Inactive");
                continue;
            }

            //if is first
            if (toggleButton.Classes.Contains("IsFirst"))
            {
                _currentRoom = i;
                grid.Classes.Add("Showering");
            }

            activeRooms++;
        }

        //No active rooms
        if (activeRooms < 1) return;

        // showerTimes is indexed by room, and it is reordered into shower order in the loop below.
        var showerTimes = GetShowerTimes();

        //create dynamic arrays for shower order
        _showerOrder = new int[activeRooms];
        _hasShowered = new bool[activeRooms];
        _showerTimes = new int?[activeRooms];

        for (var i = 0; i < count; i++)
        {
            if (RoomGridContainer.Children[i] is not Grid grid)
                continue;

            if (grid.Children[0] is not ToggleButton { Tag: var tag })
                continue;

            // An untagged toggle was never clicked, so its room is faded out instead of being
            // added to the order.
            if (tag is not int clickPosition)
            {
                grid.Opacity = 0.1;
                continue;
            }

            grid.Classes.Add("Active");
            // clickPosition must be between 0 and activeRooms - 1; the counter reset in ResetPod
            // and the hit-test lock in RoomToggleBtn keep the tags in that range.
            _showerOrder[clickPosition] = i;
            _showerTimes[clickPosition] = showerTimes[i];
            
        }

        // Moving to the next room only makes sense when more than one room is in the order.
        if (_showerOrder.Length > 1)
            NextRoomBtn.IsEnabled = true;

        ViewModel._showerOrder = _showerOrder;

        //disable all buttons xd
        foreach (var child in RoomGridContainer.Children)
            if (child is Grid grid && grid.Children[0] is ToggleButton btn)
            {
                // The order is already captured in the arrays, so the toggles are unchecked and
                // disabled, and room state is shown from here on only by grid classes.
                btn.IsChecked = false;
                btn.IsEnabled = false;
            }

        ViewModel.IsPodConfigured = true;

        StartTimerBtn.IsEnabled = true;
        PodSaveBtn.IsEnabled = false;

        // Only an explicit false skips the rearrangement; a null value, when there is no
        // PodsViewModel, still leads to RearrangeRooms.
        if (ShowRoomsInOrderOfShower == false)
            return;

        RearrangeRooms();
    }
}
