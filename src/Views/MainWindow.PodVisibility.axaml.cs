/*
 * Shows and hides pods, switches the room-order display, saves shower orders and runs the in-app
 * update for the main window. Every pod is a Grid child of PodContentGrid whose second child is a
 * ContentControl holding a Pods view with a PodsViewModel. Visibility changes clear each pod
 * grid's Row, Column and RowSpan and set IsVisible, IsEnabled and IsHitTestVisible together, then
 * ReloadPodGrid lays the grid out again. The enabled flag doubles as the visible flag, so counting
 * enabled grids gives the visible-pod count.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ShowerManagerv3.Services;
using ShowerManagerv3.ViewModels;
using System.Text.Json;
using System.Threading.Tasks;
using Velopack;
using Avalonia.Themes.Fluent;
using Avalonia.Styling;

namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    // Async method to hide a pod by its letter.
    private async void HidePod(char podLetter)
    {
        try
        {
            // Enabled grids are counted as visible, because hiding a pod always clears IsEnabled
            // along with IsVisible.
            var visiblePods = PodContentGrid.Children
                .OfType<Grid>()
                .Where(c => c.IsEnabled)
                .ToList();

            // Exactly one enabled pod blocks the request, whichever letter was asked for.
            if (visiblePods.Count == 1)
            {
                ShowWarningToast("Cannot hide all pods. At least one pod must remain visible.");
                return;
            }

            // The count stored here is taken before the requested pod is hidden.
            _vm?.VisiblePodCount = visiblePods.Count.ToString();

            // Mark that the layout has been changed.
            isLayoutChanged = true;

            foreach (var child in PodContentGrid.Children)
            {
                if (child is not Grid podGrid) continue;
                // Each pod grid must have at least two children; a shorter one makes this index
                // throw, and the catch below logs it.
                if (podGrid.Children[1] is not ContentControl contentControl) continue;
                if (contentControl.Content is not Pods podContent) continue;
                var podViewModel = podContent.DataContext as PodsViewModel;

                // Clear the visual grid attached properties, to avoid weird flipflops.
                podGrid.ClearValue(Grid.ColumnProperty);
                // Every pod's position is cleared, not only the hidden one's, so ReloadPodGrid
                // places all of them from scratch.
                podGrid.ClearValue(Grid.RowProperty);
                podGrid.ClearValue(Grid.RowSpanProperty);

                if (podLetter == podViewModel!.PodLetter)
                {
                    var timer = podContent.ShowerTimer;
                    // A missing timer counts as stopped; a pod whose timer is running is left
                    // visible without any message.
                    if (timer?.IsEnabled != true)
                    {
                        podGrid.IsHitTestVisible = false;
                        podGrid.IsVisible = false;
                        podGrid.IsEnabled = false;
                    }
                }
            }

            // Runs after the loop so the grid is rebuilt once, from the final set of enabled pods.
            await ReloadPodGrid();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error resetting pod visibility: {ex.Message}");
        }
    }

    private async void Pod_Visibility_Updated(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not ToggleButton toggle) return;

            var visiblePods = PodContentGrid.Children
                .OfType<Grid>()
                .Where(c => c.IsEnabled)
                .ToList();

            // Hiding the last enabled pod is refused, and the button is re-checked so it matches
            // that state.
            if (visiblePods.Count <= 1 && toggle.IsChecked == false)
            {
                toggle.IsChecked = true;
                ShowWarningToast("Cannot hide all pods. At least one pod must remain visible.");
                return;
            }

            // Update VisiblePodCount
            _vm?.VisiblePodCount = visiblePods.Count.ToString();

            // Mark layout changed
            isLayoutChanged = true;

            // Identify which pod was toggled
            var targetPod = toggle.Tag?.ToString()?.FirstOrDefault();
            // Value throws if the button is in the indeterminate state, and the catch below logs
            // it.
            bool isVisible = toggle.IsChecked.Value;

            foreach (var child in PodContentGrid.Children)
            {
                if (child is not Grid podGrid) continue;
                if (podGrid.Children[1] is not ContentControl contentControl) continue;
                if (contentControl.Content is not Pods podContent) continue;

                // The null-forgiving cast throws if the content's DataContext is not a
                // PodsViewModel; that exception is also caught and logged.
                var podLetter = (podContent.DataContext as PodsViewModel)!.PodLetter;

                // Clear attached layout properties to avoid transposing issues
                podGrid.ClearValue(Grid.ColumnProperty);
                podGrid.ClearValue(Grid.RowProperty);
                podGrid.ClearValue(Grid.RowSpanProperty);

                // A Tag of "B" matches the pod whose letter is 'B'; a null or empty Tag matches no
                // pod.
                if (podLetter == targetPod)
                {
                    var timer = podContent.ShowerTimer;
                    // With the timer running, the button's check state is flipped back so it still
                    // shows the pod as it is, and the pod's visibility is left alone.
                    if (timer?.IsEnabled == true)
                    {
                        // Prevent toggle if timer running
                        toggle.IsChecked = !toggle.IsChecked;
                    }
                    else
                    {
                        // Set visibility and hit testing
                        podGrid.IsHitTestVisible = isVisible;
                        podGrid.IsVisible = isVisible;
                        podGrid.IsEnabled = isVisible;
                    }
                }
            }

            // As in HidePod, the layout is rebuilt once after every pod's attached positions have
            // been cleared.
            await ReloadPodGrid();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error resetting pod visibility: {ex.Message}");
        }
    }



    private async void ToggleShowRoomsInOrderOfShower(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not ToggleButton button) return;

            // The children are copied to a list first, so the awaited calls below walk a fixed set
            // of pods.
            var podGrids = PodContentGrid.Children.OfType<Grid>().ToList();

            foreach (var child in podGrids)
            {
                if (child.Children[1] is not ContentControl contentControl) continue;
                if (contentControl.Content is not Pods podContent) continue;
                if (podContent.DataContext is not PodsViewModel viewModel) continue;

                // An unchecked or indeterminate button both count as false.
                viewModel.ShowRoomsInOrderOfShower = button.IsChecked == true;

                // Pods are updated one after another, each awaited before the next starts.
                await podContent.ToggleShowRoomsInOrderOfShower();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }


    // Writes each pod's shower order to the shared settings and saves them; called when the
    // window opens and when it closes.
    private async Task SaveShowerOrdersAsync()
    {
        var userSettings = _vm?._settings.Current;
        var sharedSettings = _vm?._settings.Shared;

        // Both settings objects must exist, although only the shared one is written below.
        if (userSettings == null || sharedSettings == null) return;

        string? p1 = null, p2 = null, p3 = null, p4 = null, p5 = null;

        // A child's index in PodContentGrid picks its slot: index 0 goes to Pod1ShowerOrder, up to
        // index 4 for Pod5; children past index 4 are not stored.
        for (int i = 0; i < PodContentGrid.Children.Count; i++)
        {
            var podGrid = PodContentGrid.Children[i] as Grid;
            if (podGrid is null) continue;
            if (podGrid.Children[1] is not ContentControl contentControl) continue;
            if (contentControl.Content is not Pods podContent) continue;
            if (podContent.ViewModel is not PodsViewModel viewModel) continue;

            // The current order wins over the history; for example, an order of 3, 1, 2 is saved
            // as "3,1,2".
            var order = viewModel._showerOrder;
            if (order is not null)
            {
                switch (i)
                {
                    case 0: p1 = string.Join(",", order); break;
                    case 1: p2 = string.Join(",", order); break;
                    case 2: p3 = string.Join(",", order); break;
                    case 3: p4 = string.Join(",", order); break;
                    case 4: p5 = string.Join(",", order); break;
                }
            }
            else if (viewModel?.ShowerOrderHistory is not null)
            {
                switch (i)
                {
                    case 0: p1 = string.Join(",", viewModel?.ShowerOrderHistory); break;
                    case 1: p2 = string.Join(",", viewModel?.ShowerOrderHistory); break;
                    case 2: p3 = string.Join(",", viewModel?.ShowerOrderHistory); break;
                    case 3: p4 = string.Join(",", viewModel?.ShowerOrderHistory); break;
                    case 4: p5 = string.Join(",", viewModel?.ShowerOrderHistory); break;
                }
            }
        }

        // Every slot is assigned, so a pod with no order and no history has its stored value
        // replaced by null.
        sharedSettings.Pod1ShowerOrder = p1;
        sharedSettings.Pod2ShowerOrder = p2;
        sharedSettings.Pod3ShowerOrder = p3;
        sharedSettings.Pod4ShowerOrder = p4;
        sharedSettings.Pod5ShowerOrder = p5;

        // _vm is not null here, because the early return above covers that case.
        await _vm?._settings.SaveAsync();
    }

    // Async method called when the window is opened.
    private async Task MainWindow_Opened(object? sender, EventArgs e)
    {
        try
        {
            // Only raises the welcome flag; if _vm is null, the exception is swallowed.
            _vm!.WelcomeBoxOpened = true;
        }
        catch { }
    }
    
    // Async method to update the app using Velopack.
    private async void UpdateApp()
    {
        Update? updateWindow = null;
        try
        {
            var result = await ConfirmAsync("Updating will result in restarting the app. Pod configurations, active timers will not be saved. Do you want to continue?", "Confirm");
            
            if (result)
            {
                // The settings panel is closed before the update starts.
                if (SettingsBox.IsVisible)
                {
                    CloseSettings();
                }
                
                if (_vm != null)
                {
                    // Blocks closing the app while the download is running; this is undone on
                    // success and again in the catch.
                    _vm.CanCloseApp = false;
                }
                // The Update window tells the user to wait while the download runs.
                updateWindow = new Update();
                updateWindow.Show(this);
                // Both fields use the null-forgiving operator, so the update manager and new
                // version must be set before this method runs.
                await _updateManager!.DownloadUpdatesAsync(_newVersion!);

                // Settings are saved after the download finishes and before the restart.
                await _vm?._settings.SaveAsync();
                
                if (_vm != null)
                {
                    _vm.CanCloseApp = true;
                }
                // Gives a short pause before ApplyUpdatesAndRestart.
                await Task.Delay(100);
                _updateManager?.ApplyUpdatesAndRestart(_newVersion);
            }
        }
        catch (Exception ex)
        {
            // The wait window is closed only on failure; on success the app restarts and this
            // window goes away with it.
            updateWindow?.Close();
            _vm?.CanCloseApp = true;
            Console.WriteLine($"Error updating app: {ex.Message}");
        }
    }

}
