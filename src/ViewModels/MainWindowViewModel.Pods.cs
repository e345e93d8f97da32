using System;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using ShowerManagerv3.Services;

namespace ShowerManagerv3.ViewModels;

/// <summary>
/// The pod program's main window state and the settings it keeps between runs.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    public readonly SettingsStore _settings = new();

    [ObservableProperty] private double _volume;
    [ObservableProperty] private bool _canCloseApp = true;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsAnyPodConfigured))] private int _podsConfiguredCount;
    [ObservableProperty] private bool _isStartBtnEnabled;
    [ObservableProperty] private string _visiblePodCount = "5";
    [ObservableProperty] private bool _welcomeBoxOpened;

    /// <summary>
    /// The profile in use: the user's settings.
    /// </summary>
    [ObservableProperty] private UserSettings? _selectedProfile;

    public MainWindowViewModel()
    {
        _volume = _settings.Current.Volume;
        // Posted, so the window that applies the profile listens before it is set.
        Dispatcher.UIThread.Post(() => SelectedProfile = _settings.Current);
    }

    public event EventHandler? SelectedProfileApplied;

    public bool IsAnyPodConfigured => PodsConfiguredCount > 0;

    public int HideOtherPod => _settings.Shared.HideOtherPod;

    partial void OnVolumeChanged(double value) => _settings.Current.Volume = value;

    partial void OnSelectedProfileChanged(UserSettings? value) => SelectedProfileApplied?.Invoke(this, EventArgs.Empty);
}
