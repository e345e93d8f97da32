/*
 * Builds the controls for the data templates in MainWindow's settings panel. Four builders each
 * return a TextBlock bound to the item's Title. Two builders return a stretched, centred button
 * made by a shared helper. The button binds its content and command parameter to Name and sends
 * clicks to the MainWindow found as the root object of the service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    private static partial class SettingsBoxTemplates
    {
        /// <summary>
        /// Build_14 through Build_17 are identical: each call makes a new TextBlock whose Text
        /// follows the Title of the item the template is applied to.
        /// </summary>
        public static object Build_14(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            return textBlock;
        }

        public static object Build_15(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            return textBlock;
        }

        public static object Build_16(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            return textBlock;
        }

        public static object Build_17(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            return textBlock;
        }

        public static object BuildMainThemeButton(IServiceProvider serviceProvider)
        {
            return BuildThemeButton(serviceProvider);
        }

        public static object Build_19(IServiceProvider serviceProvider)
        {
            return BuildThemeButton(serviceProvider);
        }

        private static Button BuildThemeButton(IServiceProvider serviceProvider)
        {
            // The owner is resolved once per button; if the provider is null, lacks a root object
            // provider, or its root isn't a MainWindow, owner stays null and clicks do nothing.
            var owner = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as MainWindow;

            var button = new Button();
            button.Bind(ContentControl.ContentProperty, new Binding("Name"));
            // Content and CommandParameter both carry the item's Name, so the sender passed to the
            // click handler holds it in either property.
            button.Bind(Button.CommandParameterProperty, new Binding("Name"));
            // The lambda captures the owner resolved above instead of looking the window up again
            // at click time.
            button.Click += (sender, e) => owner?.ChangeDefaultTheme_OnClick(sender, e);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Center;
            button.Margin = new Thickness(0, 2, 0, 2);
            return button;
        }
    }
}
