/*
 * Defines the app's theme variants and a table pairing each with a display name. The three
 * built-in entries come first, then the custom themes sorted by name. That combined list drives
 * name-to-variant lookup, variant-to-name lookup and membership checks, all case-insensitive on
 * the display name. Blank or unknown input falls back to Main. The Create methods return a new
 * observable collection on each call, so the static lists themselves are never handed out.
 */
using Avalonia.Styling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ShowerManagerv3.ViewModels;

namespace ShowerManagerv3.Themes;

public static class ThemeCatalog
{
    /// <summary>
    /// Each custom variant inherits from Dark (Frosted from Light), so any resource it does not
    /// define resolves from that base variant.
    /// </summary>
    public static readonly ThemeVariant Meldenex = new("Meldenex", ThemeVariant.Dark);
    public static readonly ThemeVariant America = new("America", ThemeVariant.Dark);
    public static readonly ThemeVariant Lanrolix = new("Lanrolix", ThemeVariant.Dark);
    public static readonly ThemeVariant Candy = new("Candy", ThemeVariant.Dark);
    public static readonly ThemeVariant Chelsie = new("Marisol", ThemeVariant.Dark);
    public static readonly ThemeVariant CherryVanilla = new("CherryVanilla", ThemeVariant.Dark);
    public static readonly ThemeVariant Creamsicle = new("Creamsicle", ThemeVariant.Dark);
    public static readonly ThemeVariant Forest = new("Forest", ThemeVariant.Dark);
    public static readonly ThemeVariant Frosted = new("Frosted", ThemeVariant.Light);
    public static readonly ThemeVariant Golden = new("Golden", ThemeVariant.Dark);
    public static readonly ThemeVariant Halloween = new("Halloween", ThemeVariant.Dark);
    public static readonly ThemeVariant Main = new("Main", ThemeVariant.Dark);
    public static readonly ThemeVariant Ocean = new("Ocean", ThemeVariant.Dark);
    public static readonly ThemeVariant RedAlert = new("RedAlert", ThemeVariant.Dark);
    public static readonly ThemeVariant ShowerNoir = new("ShowerNoir", ThemeVariant.Dark);
    public static readonly ThemeVariant Sonic = new("Sonic", ThemeVariant.Dark);
    public static readonly ThemeVariant Sunflower = new("Sunflower", ThemeVariant.Dark);
    public static readonly ThemeVariant Sunset = new("Sunset", ThemeVariant.Dark);
    public static readonly ThemeVariant Terminal = new("Terminal", ThemeVariant.Dark);
    public static readonly ThemeVariant Watermelon = new("Watermelon", ThemeVariant.Dark);

    /// <summary>
    /// These are the built-in choices, placed ahead of the custom ones. Main is also the fallback
    /// for every lookup.
    /// </summary>
    private static readonly IReadOnlyList<ThemeItem> MainThemes =
    [
        new() { Name = "Main", Variant = Main },
        new() { Name = "Dark", Variant = ThemeVariant.Dark },
        new() { Name = "Light", Variant = ThemeVariant.Light },
    ];

    /// <summary>
    /// Sorted case-insensitively by display name when the type initializes, so Meldenex lands
    /// between Marisol and Ocean. Some display names differ from their variant keys, such as
    /// "Cherry Vanilla" and "Shower Noir", which have spaces the keys lack.
    /// </summary>
    private static readonly IReadOnlyList<ThemeItem> CustomThemes =
    [
        .. new ThemeItem[]
        {
            new() { Name = "America", Variant = America },
            new() { Name = "Lanrolix", Variant = Lanrolix },
            new() { Name = "Candy", Variant = Candy },
            new() { Name = "Marisol", Variant = Chelsie },
            new() { Name = "Cherry Vanilla", Variant = CherryVanilla },
            new() { Name = "Creamsicle", Variant = Creamsicle },
            new() { Name = "Forest", Variant = Forest },
            new() { Name = "Frosted", Variant = Frosted },
            new() { Name = "Golden", Variant = Golden },
            new() { Name = "Halloween", Variant = Halloween },
            new() { Name = "Ocean", Variant = Ocean },
            new() { Name = "RedAlert", Variant = RedAlert },
            new() { Name = "Shower Noir", Variant = ShowerNoir },
            new() { Name = "Sonic", Variant = Sonic },
            new() { Name = "Sunflower", Variant = Sunflower },
            new() { Name = "Sunset", Variant = Sunset },
            new() { Name = "Terminal", Variant = Terminal },
            new() { Name = "Watermelon", Variant = Watermelon },
            new() { Name = "Meldenex", Variant = Meldenex },
        }.OrderBy(theme => theme.Name, StringComparer.OrdinalIgnoreCase),
    ];

    /// <summary>
    /// This field must stay below MainThemes and CustomThemes. Static fields initialize in textual
    /// order, and spreading a list that is still null would throw.
    /// </summary>
    private static readonly IReadOnlyList<ThemeItem> AllThemes =
    [
        .. MainThemes,
        .. CustomThemes,
    ];

    /// <summary>
    /// Matches on display name, not variant key: "shower noir" returns ShowerNoir, while
    /// "ShowerNoir" finds no entry and returns Main.
    /// </summary>
    public static ThemeVariant GetVariant(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Main;
        }

        return AllThemes.FirstOrDefault(theme => string.Equals(theme.Name, name, StringComparison.OrdinalIgnoreCase))?.Variant ?? Main;
    }

    public static string GetName(ThemeVariant? variant)
    {
        if (variant is null)
        {
            return "Main";
        }

        // Returns the first matching entry's name, so CherryVanilla reports "Cherry Vanilla". A
        // variant outside the catalog falls back to its ToString text, then to "Main" if that is
        // null.
        return AllThemes.FirstOrDefault(theme => Equals(theme.Variant, variant))?.Name
               ?? variant.ToString() ?? "Main";
    }

    /// <summary>
    /// Uses the same comparison as GetVariant, so true means GetVariant finds an entry rather than
    /// falling back.
    /// </summary>
    public static bool Contains(string? name)
        => !string.IsNullOrWhiteSpace(name)
           && AllThemes.Any(theme => string.Equals(theme.Name, name, StringComparison.OrdinalIgnoreCase));

    public static ObservableCollection<ThemeItem> CreateMainThemesCollection()
    {
        // The collection is new on each call, but the ThemeItem objects in it are the shared
        // static references, not copies.
        ObservableCollection<ThemeItem> items = [];
        foreach (ThemeItem item in MainThemes)
        {
            items.Add(item);
        }

        return items;
    }

    public static ObservableCollection<ThemeItem> CreateCustomThemesCollection()
    {
        ObservableCollection<ThemeItem> items = [];
        foreach (ThemeItem item in CustomThemes)
        {
            items.Add(item);
        }

        return items;
    }

    public static ObservableCollection<ThemeItem> CreateAllThemesCollection()
    {
        ObservableCollection<ThemeItem> items = [];
        foreach (ThemeItem item in AllThemes)
        {
            items.Add(item);
        }

        return items;
    }
}
