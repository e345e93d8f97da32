using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.Messaging;
using ShowerManagerv3.ViewModels;
using ShowerManagerv3.Views;

namespace ShowerManagerv3;

public partial class App : Application
{
    public override void Initialize()
    {
        // Inicializa os estilos e recursos do Avalonia
        AvaloniaXamlLoader.Load(this);

        // Monitora mudanças no tema do SO (Windows/Linux)
        this.ActualThemeVariantChanged += (_, __) =>
        {
            // Dispara a mensagem somente se o utilizador estiver no modo FollowColorScheme
            if (ConfigService.Load().ThemeConfig == AppThemeConfig.FollowColorScheme)
            {
                // The settings are reloaded on every system scheme change, so a switch to or from
                // FollowColorScheme made after start-up is respected without restarting.
                WeakReferenceMessenger.Default.Send(new ConfigChangedMessage(
                    SettingsSection.General, "FollowColorSchemeChanged"));
            }
        };
    }
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var cfg = ConfigService.Load();

            // FORÇA O CARREGAMENTO DO TEMA NA INICIALIZAÇÃO DO SISTEMA
            cfg.EnsureValidThemeColors();
            // Theme colours are repaired before the theme is applied, so the theme engine never
            // receives invalid colour values from a saved configuration.
            ThemeEngine.Load(cfg);

            var login = new LoginWindow();
            // The inspector is built on the login window and both go to the view model, which owns
            // them from here.
            var inspector = new InspectorDebugWindow(login);
            DataContext = new LoginViewModel(login, inspector);
            desktop.MainWindow = login;
            
        }

        // Runs after the main window is set so the desktop lifetime opens the login window.
        base.OnFrameworkInitializationCompleted();
    }
}
