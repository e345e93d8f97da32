/*
 * Runs the main window. It builds the five pod views, keeps view-model event subscriptions in step
 * with DataContext, and applies the view model's volume to the sound output. It also checks for
 * application updates and handles the window buttons, dragging and closing. The constructor
 * creates two unbounded single-reader channels, one of strings for sounds and one of warning-toast
 * requests, and sets up sound and drag-and-drop over the pod content areas. It then wires Loaded,
 * Opened, SizeChanged and Closing. Closing takes two passes: the first cancels the close, copies
 * window geometry into the current user settings and calls Close again; the second lets the close
 * through.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Styling;
using Avalonia.VisualTree;
using NAudio.Wave;
using ShowerManagerv3.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Channels;
using Velopack;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Services.Messaging;
using Window = Avalonia.Controls.Window;
using System.Threading;

namespace ShowerManagerv3.Views
{
    /// <summary>
    /// Main application window. Handles UI composition, user interactions, and
    /// coordinates viewmodel events, persistence, and audio services.
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool _ignoreWindowResize;
        /// <summary>
        /// Set once the first closing pass has copied window geometry, which lets the repeated
        /// close request through.
        /// </summary>
        private bool _isClosingAfterSave;
        public bool isLayoutChanged;
        /// <summary>
        /// The update CheckForAppUpdates found; null until one is found.
        /// </summary>
        private UpdateInfo? _newVersion;
        private MainWindowViewModel? _vm;
        //Sound
        private Task? _soundWorkerTask;
        /// <summary>
        /// Cancelled in OnClosed to stop the sound worker.
        /// </summary>
        private CancellationTokenSource? _soundWorkerCts;
        /// <summary>
        /// SingleReader set and SingleWriter cleared tell the channel that one consumer reads while
        /// any thread may queue a sound.
        /// </summary>
        private readonly Channel<string> _soundQueue;
        /// <summary>
        /// The device currently playing; ApplyVolumeToCurrentSound reads it under _soundLock.
        /// </summary>
        private WaveOutEvent? _currentOutputDevice;
        private readonly object _soundLock = new();
        private WaveOutEvent outputDevice;

        // Warning toast
        private Task? _warningToastWorkerTask;
        private readonly Channel<WarningToastRequest> _warningToastQueue;
        /// <summary>
        /// Stays null in development runs, which makes CheckForAppUpdates return at once.
        /// </summary>
        private readonly UpdateManager? _updateManager;
        private bool _firstRun;

        public MainWindow()
        {
            _soundQueue = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false
            });

            _warningToastQueue = Channel.CreateUnbounded<WarningToastRequest>(new UnboundedChannelOptions()
            {
                SingleReader = true,
                SingleWriter = false
            });

            outputDevice = new WaveOutEvent();
            InitializeComponent();
            // Registered for the tunnel and bubble phases with handledEventsToo false, so the
            // handler runs on slider pointer releases only while nothing has marked them handled.
            VolumeSlider.AddHandler(PointerReleasedEvent, VolumeSlider_OnPointerReleased, Avalonia.Interactivity.RoutingStrategies.Bubble | Avalonia.Interactivity.RoutingStrategies.Tunnel, false);
            InitializeSettingsBox();
            InitSound();
            // DragAndDrop receives the list of five pod content controls as built at this point;
            // DropZones builds a new list each time it is read.
            DragAndDrop = new DragAndDrop(DropZones);
            DataContextChanged += (_, _) =>
            {
                // Going through MyViewModel moves the PropertyChanged and SelectedProfileApplied
                // subscriptions over to the new view model.
                MyViewModel = DataContext as MainWindowViewModel;
                // Initial default volume; VM will overwrite with persisted value on load.
                try
                {
                    // A volume of zero or less becomes 25, and any positive value is kept;
                    // exceptions from this step are swallowed.
                    if (_vm is not null && _vm.Volume <= 0d) _vm.Volume = 25d;
                }
                catch { }
            };

            // Update checks run only outside development runs and are skipped when
            // IsRunningFromRider is true. CheckForAppUpdates is started without awaiting, so
            // construction does not wait for it.
            if (!RuntimeEnvironment.IsDevelopmentRun())
            {
                _updateManager = new UpdateManager("https://updates.example/releases/ShowerManager3");
                if (!IsRunningFromRider()) CheckForAppUpdates();
            }

            Loaded += (_, _) =>
            {
                // Posting defers showing the custom themes list until the UI-thread work already
                // queued has run.
                Dispatcher.UIThread.Post(() => CustomThemesItemsControl?.SetValue(Visual.IsVisibleProperty, true));
            };

            Opened += async (_, e) =>
            {
                // Pods are created first, then SaveShowerOrdersAsync and MainWindow_Opened are
                // awaited in that order.
                LoadPodContent();
                await SaveShowerOrdersAsync();
                await MainWindow_Opened(this, e);
            };
            // Every resize makes each pod view recompute its layout through ResizePods.
            SizeChanged += (_, _) => ResizePods();

            // Closing
            Closing += MainWindow_OnClosing;
        }

        private DragAndDrop? DragAndDrop { get; set; }

        private MainWindowViewModel? MyViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance does nothing, so handlers are never attached twice
                // to one view model.
                if (ReferenceEquals(_vm, value))
                    return;

                if (_vm is not null)
                {
                    // Detaching from the old view model stops it from driving this window once it
                    // is replaced.
                    _vm.PropertyChanged -= OnViewModelPropertyChanged;
                    _vm.SelectedProfileApplied -= OnSelectedProfileApplied;
                }

                _vm = value;

                if (_vm is not null)
                {
                    _vm.PropertyChanged += OnViewModelPropertyChanged;
                    _vm.SelectedProfileApplied += OnSelectedProfileApplied;
                }

                // Runs even for a null view model, in which case the volume falls back to 100, the
                // full level.
                ApplyVolumeToCurrentSound();
            }
        }

        private UserSettings? Settings => _vm?._settings.Current;

        private List<Control> DropZones => new()
        {
            Pod1Content,
            Pod2Content,
            Pod3Content,
            Pod4Content,
            Pod5Content,
        };

        public bool IsFirstRun
        {
            set
            {
                _firstRun = value;
            }
        }

        private void OnSelectedProfileApplied(object? sender, EventArgs e)
        {
            ApplyCurrentProfileVisualSettings();
        }

        private async void MainWindow_OnClosing(object? sender, WindowClosingEventArgs e)
        {
            // Guard: if closing is blocked, cancel immediately.
            if (_vm is { CanCloseApp: false })
            {
                // CanCloseApp false blocks every close, including the repeat request made after
                // geometry was captured.
                e.Cancel = true;
                return;
            }

            // If we're not already closing-after-save, do the one-time async save.
            var s = _vm?._settings.Current;
            // Without a settings object the close goes ahead with no geometry captured.
            if (s is null)
                return;

            if (_isClosingAfterSave) return;
            // The first request is cancelled so geometry is read while the window still exists.
            // Close in the finally block raises Closing again, and that request now passes the
            // _isClosingAfterSave check.
            e.Cancel = true;
            try
            {
                // Bounds gives the window's size in device-independent units, and Position gives
                // its top-left corner in pixels.
                s.WindowHeight = Bounds.Height;
                s.WindowWidth = Bounds.Width;
                s.WindowX = Position.X;
                s.WindowY = Position.Y;
            }
            catch (Exception exception)
            {
                // A failure is only logged; the finally block still sets the flag and closes.
                Console.WriteLine(exception);
            }
            finally
            {
                _isClosingAfterSave = true;
                Close();
            }
        }

        private async Task SaveSettingsOnCloseAsync()
        {
            var s = _vm?._settings.Current;
            if (s is null) return;
            // Writes the pods' orders beside the user settings, then saves both.
            await SaveShowerOrdersAsync();
        }

        /// <summary>
        /// True when a debugger is attached or either environment variable is non-empty; in that
        /// case the constructor skips the update check.
        /// </summary>
        private static bool IsRunningFromRider()
        {
            // 1. Check if debugger is attached (Direct run/debug in Rider)
            if (Debugger.IsAttached)
                return true;

            // 2. Check for Rider/JetBrains environment variables
            // These are set by the Rider backend/unit test runner
            string? riderPath = Environment.GetEnvironmentVariable("IDEA_INITIAL_DIRECTORY");
            string? riderResultsPath = Environment.GetEnvironmentVariable("RIDER_INSTRUMENTATION_RESULTS_PATH");

            return !string.IsNullOrEmpty(riderPath) || !string.IsNullOrEmpty(riderResultsPath);
        }

        /// <summary>
        /// With no manager, or no update available, this returns quietly; a found update is stored
        /// and UpdateGreenDot is called. Any exception goes only to debug output.
        /// </summary>
        private async Task CheckForAppUpdates()
        {
            if (_updateManager is null)
                return;

            try
            {
                var update = await _updateManager.CheckForUpdatesAsync();

                if (update is null)
                    return;

                _newVersion = update;
                UpdateGreenDot();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Update] Check failed: {ex}");
            }
        }

        private void ResizePods()
        {
            PodContentGrid?.Children
                .OfType<Grid>()
                .ToList()
                .ForEach(grid =>
                {
                    // The content control is taken as the second child of each grid; a grid whose
                    // second child is not a ContentControl holding Pods is skipped.
                    if (grid.Children[1] is ContentControl { Content: Pods pods })
                    {
                        pods.ResizeEvent();
                    }
                });
        }

        protected override async void OnClosed(EventArgs e)
        {
            // Pod orders are saved before the sound worker's token is cancelled and the base close
            // logic runs.
            await SaveSettingsOnCloseAsync();
            if (_soundWorkerCts is not null) await _soundWorkerCts.CancelAsync();
            base.OnClosed(e);
        }

        private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.Volume))
                ApplyVolumeToCurrentSound();

            if (e.PropertyName == nameof(MainWindowViewModel.SelectedProfile))
            {
                // Give VM a moment to finish profile->global apply (ShowGridLines, DisableNewBreak, etc.)
                await Task.Delay(200);
                ApplyCurrentProfileVisualSettings();
            }
        }

        private void ApplyVolumeToCurrentSound()
        {
            try
            {
                // Maps the 0 to 100 volume to 0 to 1 and clamps it: 25 gives 0.25, 150 gives 1.0
                // and -5 gives 0. With no view model it uses 100, full volume.
                var vol = (float)Math.Clamp((MyViewModel?.Volume ?? 100) / 100.0, 0.0, 1.0);

                lock (_soundLock)
                {
                    if (_currentOutputDevice is not null)
                        _currentOutputDevice.Volume = vol;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        // Drag handling
        private void DragHandle_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a left-button press starts a window move, and a press whose source is a Button
            // is left for the button.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                return;

            if (IsInsideHeaderInteractive(e.Source))
                return;

            BeginMoveDrag(e);
            e.Handled = true;
        }

        private static bool IsInsideHeaderInteractive(object? eventSource)
        {
            if (eventSource is not Button btn) return false;
            // Yields true exactly when the event source is a Button.
            return btn.GetVisualAncestors().Prepend(btn)
                .OfType<Control>()
                .Any(c => c is Button);
        }


        /// <summary>
        /// Loads pod content and preserves current visibility, size, and layout
        /// behavior for five displayed Pods.
        /// </summary>
        private void LoadPodContent()
        {
            // Shared settings give each pod its saved shower order and the default shower time;
            // with no view model both are null.
            var settings = MyViewModel?._settings.Shared;

            // Each pod gets its own Pods view and PodsViewModel with a letter, a name and room
            // names; the fifth, letter O, also sets a fifth room and IsFiveRooms.
            Pod1Content.Content = new Pods
            {
                HostWindow = this,
                DataContext = new PodsViewModel
                {
                    ShowerOrderHistory = settings?.Pod1ShowerOrder,
                    DefaultShowerTime = settings?.DefaultShowerTime,
                    PodLetter = 'A',
                    PodName = "Alpha",
                    RoomName1 = "A1",
                    RoomName2 = "A2",
                    RoomName3 = "A3",
                    RoomName4 = "A4"
                }
            };

            Pod2Content.Content = new Pods
            {
                HostWindow = this,
                DataContext = new PodsViewModel
                {
                    ShowerOrderHistory = settings?.Pod2ShowerOrder,
                    DefaultShowerTime = settings?.DefaultShowerTime,
                    PodLetter = 'B',
                    PodName = "Bravo",
                    RoomName1 = "B1",
                    RoomName2 = "B2",
                    RoomName3 = "B3",
                    RoomName4 = "B4"
                }
            };

            Pod3Content.Content = new Pods
            {
                HostWindow = this,
                DataContext = new PodsViewModel
                {
                    ShowerOrderHistory = settings?.Pod3ShowerOrder,
                    DefaultShowerTime = settings?.DefaultShowerTime,
                    PodLetter = 'C',
                    PodName = "Charlie",
                    RoomName1 = "C1",
                    RoomName2 = "C2",
                    RoomName3 = "C3",
                    RoomName4 = "C4"
                }
            };

            Pod4Content.Content = new Pods
            {
                HostWindow = this,
                DataContext = new PodsViewModel
                {
                    ShowerOrderHistory = settings?.Pod4ShowerOrder,
                    DefaultShowerTime = settings?.DefaultShowerTime,
                    PodLetter = 'D',
                    PodName = "Delta",
                    RoomName1 = "D1",
                    RoomName2 = "D2",
                    RoomName3 = "D3",
                    RoomName4 = "D4"
                }
            };

            Pod5Content.Content = new Pods
            {
                HostWindow = this,
                DataContext = new PodsViewModel
                {
                    ShowerOrderHistory = settings?.Pod5ShowerOrder,
                    DefaultShowerTime = settings?.DefaultShowerTime,
                    PodLetter = 'O',
                    PodName = "Other",
                    RoomName1 = "OBS",
                    RoomName2 = "MP1",
                    RoomName3 = "MP2",
                    RoomName4 = "V41",
                    RoomName5 = "HLD",
                    IsFiveRooms = true,
                }
            };

            // Apply configured hide/show for pods.
            // 1 = hide pod on app startup if empty
            // 2 = hide pod on app startup in all cases
            if (MyViewModel?.HideOtherPod > 0)
            {
                // Mode 1 hides the other pod only when its saved order is exactly an empty string,
                // so a null order keeps it visible. TogglePodVisibility flips the current state,
                // so this depends on the pod being visible at this point.
                if (MyViewModel?.HideOtherPod == 1)
                {
                    if (settings?.Pod5ShowerOrder == string.Empty)
                        TogglePodVisibility('O');
                }
                if (MyViewModel?.HideOtherPod == 2)
                {
                    TogglePodVisibility('O');
                }
    
            }
        }

        /// <summary>
        /// Toggles window between maximized and restored states.
        /// </summary>
        /// <param name="sender">Maximize/restore button.</param>
        private void MaximizeBtnClick(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
                return;

            SettingsBtn?.Flyout?.Hide();

            if (btn.Content is not StackPanel panel)
                return;

            // The first two text blocks are the icon and the label; each is updated to describe
            // what the next click will do.
            var textBlocks = panel.Children.OfType<TextBlock>().ToList();
            var maxIcon = textBlocks.ElementAtOrDefault(0);
            var restoreIcon = textBlocks.ElementAtOrDefault(1);

            switch (WindowState)
            {
                case WindowState.Maximized:
                    if (maxIcon is not null) maxIcon.Text = "compress";
                    if (restoreIcon is not null) restoreIcon.Text = "Maximize";
                    WindowState = WindowState.Normal;
                    ParentCont.CornerRadius = new CornerRadius(10);
                    break;

                default:
                    if (maxIcon is not null) maxIcon.Text = "up-down-left-right";
                    if (restoreIcon is not null) restoreIcon.Text = "Restore";
                    WindowState = WindowState.Maximized;
                    ParentCont.CornerRadius = new CornerRadius(0);
                    break;
            }
        }

        /// <summary>
        /// Minimizes the main window.
        /// </summary>
        /// <param name="sender">Minimize button.</param>
        private void MinimizeBtnClick(object? sender, RoutedEventArgs e)
        {
            // Nothing happens unless the app menu flyout exists; it is hidden before the window is
            // minimized.
            if (AppMenuBtn?.Flyout is not Flyout flyout)
                return;

            flyout.Hide();
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the application, asking for confirmation if any pod is configured.
        /// </summary>
        /// <param name="sender">Close button.</param>
        private async void NewCloseBtn_OnClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (AppMenuBtn?.Flyout is not Flyout flyout)
                    return;

                flyout.Hide();

                // A blocked close returns silently here; the Closing handler checks CanCloseApp as
                // well.
                if (_vm is { CanCloseApp: false })
                    return;

                if (_vm is { IsAnyPodConfigured: true })
                {
                    // The confirmation appears only when some pod is configured or in use;
                    // declining it cancels the close.
                    var proceed = await ConfirmAsync(
                        "Some Pods are configured or are in use. Do you still want to close app?",
                        "Confirm Close App");

                    if (!proceed) return;
                }

                // Content opacity drops to 0, and 1.1 seconds later the window is hidden and
                // closed, which runs the Closing handler's geometry pass.
                MainContent.Opacity = 0;
                await Task.Delay(1100);
                Opacity = 0;
                Close();
            }
            catch {}
        }
    }
}
