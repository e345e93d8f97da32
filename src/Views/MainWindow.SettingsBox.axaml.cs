using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ShowerManagerv3.Services.Messaging;
using ShowerManagerv3.Themes;
using ShowerManagerv3.ViewModels;

namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    private readonly SemaphoreSlim _toggleLock = new(1, 1);

    /// <summary>
    /// Fills the settings box: the volume slider's template, the theme lists and the update
    /// buttons, and the welcome box's close button.
    /// </summary>
    private void InitializeSettingsBox()
    {
        VolumeSlider.Template = new FuncControlTemplate<Slider>((_, scope) => SettingsBoxTemplates.BuildVolumeSlider(scope));

        var root = new RootObjectProvider(this);
        MainThemesItemsControl.ItemTemplate = new FuncDataTemplate<ThemeItem>((_, _) => (Control)SettingsBoxTemplates.BuildMainThemeButton(root));
        MainThemesItemsControl.ItemsSource = ThemeCatalog.CreateMainThemesCollection();
        CustomThemesItemsControl.ItemsSource = ThemeCatalog.CreateCustomThemesCollection();

        UpdateBtn.Click += (_, _) => UpdateApp();
        DownloadInstallerBtn.Click += (_, _) => DownloadAndRunInstaller();
        WelcomeCloseBtn.Click += (_, _) => { _vm?.WelcomeBoxOpened = false; };
    }

    /// <summary>
    /// Queues a sound file (relative to Assets/Sounds); the sound worker plays them in order.
    /// </summary>
    public void PlayMp3(string fileName) => _soundQueue.Writer.TryWrite(fileName);

    /// <summary>
    /// Queues a warning; the worker shows the queued warnings one at a time.
    /// </summary>
    public void ShowWarningToast(string message)
    {
        _warningToastQueue.Writer.TryWrite(new WarningToastRequest(message));
        _warningToastWorkerTask ??= ShowWarningToastsAsync();
    }

    private async Task ShowWarningToastsAsync()
    {
        await foreach (var request in _warningToastQueue.Reader.ReadAllAsync())
        {
            var toast = new Warning(request.Message);
            var closed = new TaskCompletionSource();
            toast.Closed += (_, _) => closed.TrySetResult();
            toast.Show(this);
            await closed.Task;
        }
    }

    /// <summary>
    /// Yes gives true; No, Cancel or closing the dialog give false.
    /// </summary>
    private async Task<bool> ConfirmAsync(string message, string title)
        => await new DialogWindow(message, title).ShowDialog<DialogResult>(this) == DialogResult.Yes;

    /// <summary>
    /// Hides the pod; the last shown pod and a pod whose timer runs stay.
    /// </summary>
    public void TogglePodVisibility(char podLetter) => HidePod(podLetter);

    /// <summary>
    /// After a visibility change the shown pods are re-laid; the re-lay itself comes back here,
    /// under _toggleLock, to bring the settings' pod toggles in line with the shown pods.
    /// </summary>
    private async Task ReloadPodGrid()
    {
        if (isLayoutChanged)
        {
            isLayoutChanged = false;
            await RefreshPodLayoutAsync();
            return;
        }

        foreach (var toggle in PodToggles.Children.OfType<ToggleButton>())
        {
            toggle.IsChecked = PodContentGrid.Children.OfType<Grid>().Any(grid =>
                grid.IsEnabled && grid.Children[1] is ContentControl { Content: Pods { ViewModel: { } podVm } }
                               && podVm.PodLetter == toggle.Tag?.ToString()?[0]);
        }
    }

    private void CloseSettings() => SettingsBtn.Flyout?.Hide();

    private async void VolumeSlider_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_vm is null) return;
        await _vm._settings.SaveAsync();
    }

    private void UpdateGreenDot()
    {
        UpdateDot.IsVisible = _newVersion is not null;
        UpdateBtn.IsEnabled = _newVersion is not null;
    }

    private static async Task DownloadFileAsync(string url, string path)
    {
        using var client = new HttpClient();
        await using var source = await client.GetStreamAsync(url);
        await using var target = File.Create(path);
        await source.CopyToAsync(target);
    }

    private async void ChangeTheme_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { CommandParameter: string name } || Settings is not { } settings) return;

        settings.Theme = name;
        ApplyCurrentProfileVisualSettings();
        await _vm!._settings.SaveAsync();
    }

    private void ChangeDefaultTheme_OnClick(object? sender, RoutedEventArgs e) => ChangeTheme_OnClick(sender, e);

    /// <summary>
    /// Applies the visual settings of the profile in use (the user's settings): the theme.
    /// </summary>
    private void ApplyCurrentProfileVisualSettings()
    {
        if (Settings is { } settings && Application.Current is { } app)
            app.RequestedThemeVariant = ThemeCatalog.GetVariant(settings.Theme);
    }

    /// <summary>
    /// Hands this window to the theme buttons that SettingsBoxTemplates builds, as their root object.
    /// </summary>
    private sealed class RootObjectProvider(MainWindow window) : IServiceProvider, IRootObjectProvider
    {
        public object RootObject => window;
        public object IntermediateRootObject => window;
        public object? GetService(Type serviceType) => serviceType == typeof(IRootObjectProvider) ? this : null;
    }
}
