/*
 * Reads the theme, settings and user account singletons at startup, then copies the saved Language
 * setting into the localization service. An exception anywhere in this sequence is caught and
 * written to the console, so startup continues without rethrowing.
 */
using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using ShowerManagerv3.Messaging;
using ShowerManagerv3.Services;
using ShowerManagerv3.ViewModels;

namespace ShowerManagerv3;

public static class Bootstrapper
{
    /// <summary>
    /// Initialize theme and settings after app has started
    /// </summary>
    public static void Initialize()
    {
        try
        {
            var themeService = ThemeService.Instance;
            var settingsService = SettingsService.Instance;
            var userService = UserAccountService.Instance;
            // Passes "en" as the fallback value when asking for the Language setting.
            var languageSetting = settingsService.GetSetting("Language", "en");
            LocalizationService.Instance.Language = languageSetting;

            Debug.WriteLine("[Bootstrapper] Initialization complete.");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Bootstrapper] Initialization Error: {ex.Message}");
        }
    }
}
