/*
 * Lays out the pod panels, plays queued sounds and downloads and starts an installer for the main
 * window. ReorganizePodLayout clears each pod grid's Grid row, column and span values and hides
 * idle pods other than the given letter before calling ReloadPodGrid. RefreshPodLayoutAsync builds
 * a fixed row and column pattern for one to five enabled pods, then reloads the grid under
 * _toggleLock and resets the drag state. InitSound creates one shared WaveOutEvent and starts
 * SoundWorkerLoop, which takes file names from _soundQueue one at a time and awaits
 * PlaySoundInternal, so sounds play in queue order. PlaySoundInternal shares the playing device
 * with its cancellation callback through _currentOutputDevice, guarded by _soundLock.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Rendering;
using Avalonia.Threading;
using NAudio.Wave;
using ShowerManagerv3.ViewModels;
using SkiaSharp;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Velopack;


namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    #region PodGrid Layout

    /// <summary>
    /// Visually reorganizes the pod layout to fill space remaining in the grid when some pods are disabled.
    /// </summary>
    private async Task ReorganizePodLayout(char podLetter)
    {
        // Counts grids by IsEnabled, not IsVisible, and takes the count before the loop below
        // disables any pods.
        List<Grid> visiblePods = PodContentGrid.Children
            .OfType<Grid>()
            .Where(c => c.IsEnabled)
            .ToList();
        

        // With no enabled pod the method does nothing, so the grid keeps its current layout.
        if (visiblePods.Count >= 1)
        {
            _vm?.VisiblePodCount = visiblePods.Count.ToString();
            isLayoutChanged = true;

            foreach (var child in PodContentGrid.Children)
            {
                if (child is Grid grid)
                {
                    // Expects the pod's ContentControl as the grid's second child; grids whose
                    // second child is not a ContentControl holding a Pods with a PodsViewModel are
                    // left as they are.
                    if (grid.Children[1] is ContentControl cc && cc.Content is Pods podControl && podControl.DataContext is PodsViewModel podVM)
                    {
                        // Clearing Column, Row and RowSpan matters because the five-pod layout
                        // gives one pod a RowSpan of 2, which would otherwise carry into the next
                        // layout.
                        grid.ClearValue(Grid.ColumnProperty);
                        grid.ClearValue(Grid.RowProperty);
                        grid.ClearValue(Grid.RowSpanProperty);
                        if (podLetter != podVM.PodLetter)
                        {
                            // A pod whose ShowerTimer is running stays visible and enabled even
                            // when its letter differs, so a shower in progress is never hidden.
                            if (podControl.ShowerTimer is null || !podControl.ShowerTimer.IsEnabled)
                            {
                                grid.IsHitTestVisible = false;
                                grid.IsVisible = false;
                                grid.IsEnabled = false;
                            }
                        }
                    }

                }
            }

            // Called without taking _toggleLock, unlike the call in RefreshPodLayoutAsync.
            await ReloadPodGrid();
        }
    }

    /// <summary>
    /// Sets predetermined pod layout for 1-5 visible controls (pod).
    /// </summary>
    /// <returns></returns>
    private async Task RefreshPodLayoutAsync()
    {
        List<Grid> visiblePods = PodContentGrid.Children
        .OfType<Grid>()
        .Where(c => c.IsEnabled)
        .ToList();

        _vm?.VisiblePodCount = visiblePods.Count.ToString();

        // Definitions are rebuilt on every call, so the switch below alone decides the final rows
        // and columns.
        PodContentGrid.ColumnDefinitions.Clear();
        PodContentGrid.RowDefinitions.Clear();

        // Positions follow the order of PodContentGrid.Children. Any count other than 1 to 5,
        // including zero, leaves the definitions empty and assigns no positions.
        switch (visiblePods.Count)
        {
            case 1:
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                visiblePods[0].SetValue(Grid.ColumnProperty, 0);
                visiblePods[0].SetValue(Grid.RowProperty, 0);

                break;
            case 2:
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                visiblePods[0].SetValue(Grid.ColumnProperty, 0);
                visiblePods[0].SetValue(Grid.RowProperty, 0);

                visiblePods[1].SetValue(Grid.ColumnProperty, 1);
                visiblePods[1].SetValue(Grid.RowProperty, 0);
                

                break;
            case 3:
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                visiblePods[0].SetValue(Grid.ColumnProperty, 0);
                visiblePods[0].SetValue(Grid.RowProperty, 0);

                visiblePods[1].SetValue(Grid.ColumnProperty, 1);
                visiblePods[1].SetValue(Grid.RowProperty, 0);

                visiblePods[2].SetValue(Grid.ColumnProperty, 2);
                visiblePods[2].SetValue(Grid.RowProperty, 0);
                break;
            // Four pods form a 2x2 block: indexes 0 and 1 on row 0, indexes 2 and 3 on row 1.
            case 4:
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                visiblePods[0].SetValue(Grid.ColumnProperty, 0);
                visiblePods[0].SetValue(Grid.RowProperty, 0);

                visiblePods[1].SetValue(Grid.ColumnProperty, 1);
                visiblePods[1].SetValue(Grid.RowProperty, 0);

                visiblePods[2].SetValue(Grid.ColumnProperty, 0);
                visiblePods[2].SetValue(Grid.RowProperty, 1);

                visiblePods[3].SetValue(Grid.ColumnProperty, 1);
                visiblePods[3].SetValue(Grid.RowProperty, 1);

                break;
            // Five pods use 3 columns and 2 rows; the first four fill the left 2x2 block and index
            // 4 takes column 2 spanning both rows. For example, pods A to E give A(0,0), B(1,0),
            // C(0,1), D(1,1) and E at column 2, rows 0 and 1.
            case 5:
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                PodContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                visiblePods[0].SetValue(Grid.ColumnProperty, 0);
                visiblePods[0].SetValue(Grid.RowProperty, 0);
                visiblePods[0].IsEnabled = true;
                visiblePods[0].IsHitTestVisible = true;

                visiblePods[1].SetValue(Grid.ColumnProperty, 1);
                visiblePods[1].SetValue(Grid.RowProperty, 0);
                visiblePods[1].IsEnabled = true;

                visiblePods[2].SetValue(Grid.ColumnProperty, 0);
                visiblePods[2].SetValue(Grid.RowProperty, 1);
                visiblePods[2].IsEnabled = true;

                visiblePods[3].SetValue(Grid.ColumnProperty, 1);
                visiblePods[3].SetValue(Grid.RowProperty, 1);
                visiblePods[3].IsEnabled = true;

                visiblePods[4].SetValue(Grid.ColumnProperty, 2);
                visiblePods[4].SetValue(Grid.RowProperty, 0);
                visiblePods[4].SetValue(Grid.RowSpanProperty, 2);
                visiblePods[4].IsEnabled = true;
                visiblePods[4].IsHitTestVisible = true;
                

                break;

        }

        // Serializes the reload with other holders of _toggleLock; the release sits in finally so
        // an exception in ReloadPodGrid cannot leave the lock held.
        await _toggleLock.WaitAsync();

        try
        {
            await ReloadPodGrid();
        }
        finally
        {
            _toggleLock.Release();
        }

        // Runs after the reload, once the pods have their new positions.
        DragAndDrop.ResetDragState();
    }
    #endregion

    #region Sound

    /// <summary>
    /// Must run before anything reads from _soundQueue, since it creates the shared outputDevice
    /// and the token the worker loop stops on.
    /// </summary>
    private void InitSound()
    {
        // Tell the output device which Device to use
        outputDevice = new WaveOutEvent
        {
            DesiredLatency = 200
        };

        _soundWorkerCts = new CancellationTokenSource();

        // Only logs stream errors; completion of each single playback is handled by the per-call
        // handler in PlaySoundInternal.
        outputDevice.PlaybackStopped += (s, args) =>
        {
            if (args.Exception != null)
                Console.WriteLine("Stream error: " + args.Exception.Message);
        };

        // Unwrap is needed because the delegate returns a Task; without it _soundWorkerTask would
        // finish as soon as the loop reached its first await. LongRunning asks for a dedicated
        // thread, though after the first await the loop continues on pool threads.
        _soundWorkerTask = Task.Factory.StartNew(
            () => SoundWorkerLoop(_soundWorkerCts.Token),
            CancellationToken.None,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default
        ).Unwrap();
    }

    /// <summary>
    /// Sound worker loop that processes queued sound requests. 
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task SoundWorkerLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Blocking wait for next item
                var item = await _soundQueue.Reader.ReadAsync(token);

                // Awaiting the whole playback before reading again is what keeps sounds from
                // overlapping on the single device.
                await PlaySoundInternal(item, token);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("Sound worker loop canceled");
                // Cancellation ends the loop, while any other exception is logged and the loop
                // waits for the next item.
                break;
            }
            catch (Exception ex)
            {
                // Logging, but never crash the loop
                Console.WriteLine($"Error in sound worker loop: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Internal sound player. Plays the requested file at the configured volume
    /// until playback stops or the token is canceled.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task PlaySoundInternal(string fileName, CancellationToken token)
    {
        try
        {
            // Files are resolved under Assets/Sounds beside the executable; a missing file is
            // skipped silently and the worker moves on.
            string filePath = Path.Combine(AppContext.BaseDirectory, "Assets", "Sounds", fileName);
            if (!File.Exists(filePath))
                return;

            // The reader is disposed when the method exits, after playback has stopped.
            await using var reader = new AudioFileReader(filePath);

            // notification.mp3 always plays at full volume. Other files use Volume as a percentage
            // clamped to 0 to 1: 75 gives 0.75, 150 gives 1.0, -10 gives 0.0, and a null view
            // model gives 1.0.
            float volume = fileName.Equals("notification.mp3", StringComparison.OrdinalIgnoreCase)
                ? 1.0f
                : (float)Math.Clamp((MyViewModel?.Volume ?? 100) / 100.0, 0.0, 1.0);

            outputDevice.Volume = volume;

            // Publishes the device to the cancellation callback under the same lock that the
            // finally block uses to clear it.
            lock (_soundLock)
                _currentOutputDevice = outputDevice;

            // RunContinuationsAsynchronously keeps the code after await tcs.Task from running
            // inline on the audio thread that raises PlaybackStopped.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Subscribed before Init and Play so a stop that happens right away still completes
            // tcs.
            outputDevice.PlaybackStopped += OnStopped;

            outputDevice.Init(reader);
            outputDevice.Play();

            // On cancellation the callback stops the device, and that stop raises PlaybackStopped
            // and completes tcs, so the await below returns rather than throwing.
            await using var ctsRegistration = token.Register(() =>
            {
                lock (_soundLock)
                {
                    _currentOutputDevice?.Stop();
                }
            });

            await tcs.Task; // waits until playback finishes or token cancels

            void OnStopped(object? s, StoppedEventArgs e)
            {
                // Unsubscribes itself because outputDevice is shared; otherwise every earlier
                // playback's handler would still be attached. TrySetResult ignores a second
                // completion.
                outputDevice.PlaybackStopped -= OnStopped;
                tcs.TrySetResult();
            }
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("Sound worker loop canceled");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in sound worker loop: {ex.Message}");
        }
        finally
        {
            // Clears the reference so a cancellation that fires after this playback ends finds no
            // device to stop.
            lock (_soundLock)
                _currentOutputDevice = null;
        }
    }

    #endregion

    #region Update

    /// <summary>
    /// Being async void, it must catch its own exceptions, which the catch block does.
    /// </summary>
    private async void DownloadAndRunInstaller()
    {
        try
        {
            if (IsRunningFromRider())
                return;

            CloseSettings();
            // Blocks closing the app while the download runs; both the success path and the catch
            // block set it back to true.
            _vm?.CanCloseApp = false;

            ShowWarningToast("Downloading installer. Please wait...");

            // Task Download latest version from release site.
            string url = "https://updates.example/releases/ShowerManager3/ShowerManagerV3-win-Setup.exe";
            // The installer is saved under a fixed name in the temp folder.
            string tempPath = Path.Combine(Path.GetTempPath(), "ShowerManagerV3-win-Setup.exe");

            await DownloadFileAsync(url, tempPath);
            _vm?.CanCloseApp = true;

            // Run installer silently
            var psi = new ProcessStartInfo
            {
                FileName = tempPath,
                Arguments = "/s --silent",
                UseShellExecute = true
            };

            // UseShellExecute starts the installer through the shell, passing the silent-install
            // arguments.
            Process.Start(psi);

            // Exit current app if needed
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                lifetime.Shutdown(); // Optional, so the app can close gracefully
        }
        catch (Exception ex)
        {
            // Restored first so a failed download never leaves the app unable to close.
            _vm?.CanCloseApp = true;

            Console.WriteLine($"Unable to download or run installer: {ex.Message}");
            ShowWarningToast("Unable to download or run installer.");
        }
        
    }
    #endregion
}
