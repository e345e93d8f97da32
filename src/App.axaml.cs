using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using ShowerManagerv3.Themes;

namespace ShowerManagerv3
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            InitializeResources();
            // Runs after Resources is assigned, so the lookup searches the theme dictionaries
            // built above; its result is discarded.
            _ = this.TryFindResource("PrimaryColor", Avalonia.Styling.ThemeVariant.Default, out _);
        }

        private void InitializeResources()
        {
            // The startup variant must be one of the themes registered below, otherwise the
            // gradient keys have no variant entry to resolve from.
            RequestedThemeVariant = ThemeCatalog.Main;
            Styles.Add(new FluentTheme());

            var resources = new ResourceDictionary();
            // Each theme supplies three ARGB gradient stops, where 0xFF690010 is alpha FF, red 69,
            // green 00, blue 10. Dark and Light are registered too, so the built-in variants also
            // resolve the gradient keys.
            AddTheme(resources, ThemeCatalog.Main, 0xFF690010, 0xFF008BFF, 0xFF690010);
            AddTheme(resources, ThemeVariant.Dark, 0xFF000000, 0xFF404040, 0xFF000000);
            AddTheme(resources, ThemeVariant.Light, 0xFFFFFFFF, 0xFF909090, 0xFFFFFFFF);
            AddTheme(resources, ThemeCatalog.America, 0xFFFF0000, 0xFFFFFFFF, 0xFF0000FF);
            AddTheme(resources, ThemeCatalog.Agard, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.CherryVanilla, 0xFFFF0000, 0xFFFFFFFF, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Halloween, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.ShowerNoir, 0xFF000000, 0xFF000000, 0xFF000000);
            AddTheme(resources, ThemeCatalog.Ocean, 0xFF00BFFF, 0xFF0000FF, 0xFF00BFFF);
            AddTheme(resources, ThemeCatalog.RedAlert, 0xFFFF0000, 0xFF000000, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Sonic, 0xFF0000FF, 0xFFFFFFFF, 0xFF0000FF);
            AddTheme(resources, ThemeCatalog.Sunset, 0xFFFF0000, 0xFFFF8C00, 0xFFFF0000);
            AddTheme(resources, ThemeCatalog.Sunflower, 0xFFFFFF00, 0xFF696900, 0xFFFFFF00);
            AddTheme(resources, ThemeCatalog.Terminal, 0xFF000000, 0xFF006400, 0xFF000000);
            AddTheme(resources, ThemeCatalog.Austin, 0xFF0000FF, 0xFF008000, 0xFFFFFF00);
            AddTheme(resources, ThemeCatalog.Candy, 0xFFFF00F9, 0xFFFFFFFF, 0xFFFF00F9);
            AddTheme(resources, ThemeCatalog.Chelsie, 0xFFFF00F9, 0xFF0047FF, 0xFFFF00F9);
            AddTheme(resources, ThemeCatalog.Creamsicle, 0xFFFFA500, 0xFF9B5000, 0xFFFFA500);
            AddTheme(resources, ThemeCatalog.Forest, 0xFF007322, 0xFF824B00, 0xFF007322);
            AddTheme(resources, ThemeCatalog.Frosted, 0xFFFFFFFF, 0xFF909090, 0xFFFFFFFF);
            AddTheme(resources, ThemeCatalog.Golden, 0xFFFFA400, 0xFFFFFFFF, 0xFFFFA400);
            AddTheme(resources, ThemeCatalog.Watermelon, 0xFF00C300, 0xFFFF00F9, 0xFF00C300);
            // Assigned once after all themes are added, replacing any existing dictionary.
            Resources = resources;
        }

        /// <summary>
        /// Stops are packed 0xAARRGGBB values; an alpha byte of 00 would make that stop fully
        /// transparent.
        /// </summary>
        private static void AddTheme(ResourceDictionary resources, ThemeVariant theme, uint stop1, uint stop2, uint stop3)
        {
            var dictionary = new ResourceDictionary();
            ((IThemeVariantProvider)dictionary).Key = theme;
            dictionary.Add("ThemeGradientStop1", Color.FromUInt32(stop1));
            dictionary.Add("ThemeGradientStop2", Color.FromUInt32(stop2));
            dictionary.Add("ThemeGradientStop3", Color.FromUInt32(stop3));
            // Each variant gets its own dictionary keyed by the variant, so lookups of the same
            // three keys resolve to whichever variant is active. Adding the same variant twice
            // throws, so every ThemeCatalog entry may appear only once.
            resources.ThemeDictionaries.Add(theme, dictionary);
        }
    }
}
