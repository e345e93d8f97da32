/*
 * Builds, in code, the control template for a slider: a transparent grid holds a Track named
 * PART_Track whose range, value and orientation are template-bound to the templated Slider. The
 * track's parts are a decrease bar, an increase bar and a round thumb. The decrease bar and thumb
 * get local styles that take their background from the PrimaryAccentColor resource, or from
 * SecondaryAccentColor under an ancestor carrying both the Themed and Mirrored classes. The bars
 * and thumb draw that background through template bindings. Small helpers also return TextBlocks
 * bound to a given property path.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using NAudio.Wave;
using NAudio.CoreAudioApi;

namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    private static partial class SettingsBoxTemplates
    {
        public static Control BuildVolumeSlider(INameScope nameScope)
        {
            // Alpha is zero, so the grid is invisible but still hit-testable across its whole
            // area, not only over the thin bar.
            var grid = new Grid
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            grid.Bind(Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty), BindingPriority.Template);
            grid.Bind(Layoutable.MinHeightProperty, new TemplateBinding(Layoutable.MinHeightProperty), BindingPriority.Template);

            var track = new Track
            {
                Name = "PART_Track"
            };
            grid.Children.Add(track);
            // The Slider finds its track by the name PART_Track in this name scope, so registering
            // it is what links the track to the slider's value handling.
            track.RegisterInNameScope(nameScope);
            // Template priority lets the slider's own values flow into the track while still
            // allowing later template-level changes.
            track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty), BindingPriority.Template);
            track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty), BindingPriority.Template);
            track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty), BindingPriority.Template);
            track.Bind(Track.OrientationProperty, new TemplateBinding(Slider.OrientationProperty), BindingPriority.Template);
            track.IsDirectionReversed = false;
            track.HorizontalAlignment = HorizontalAlignment.Center;
            track.VerticalAlignment = VerticalAlignment.Stretch;
            track.Margin = new Thickness(0, 10, 0, 10);

            // Neither bar takes hits or focus, so pressing on them does not fire RepeatButton
            // behaviour.
            var decreaseButton = new RepeatButton
            {
                IsHitTestVisible = false,
                Focusable = false
            };
            // The accent styles set Background on this button, and BuildTrackBar's Border reads it
            // back through its template binding.
            AddAccentStyles<RepeatButton>(decreaseButton);
            decreaseButton.Template = new FuncControlTemplate<RepeatButton>((_, _) => BuildDecreaseBar());
            track.DecreaseButton = decreaseButton;

            // A fixed dark grey local background, with no accent styles, keeps the unfilled side
            // of the track neutral.
            var increaseButton = new RepeatButton
            {
                IsHitTestVisible = false,
                Focusable = false,
                Background = new ImmutableSolidColorBrush(0xFF404040u),
                Template = new FuncControlTemplate<RepeatButton>((_, _) => BuildIncreaseBar())
            };
            track.IncreaseButton = increaseButton;

            // 28 by 28 together with BuildThumb's corner radius of 14 gives a circle.
            var thumb = new Thumb
            {
                Width = 28,
                Height = 28
            };
            AddAccentStyles<Thumb>(thumb);
            thumb.Template = new FuncControlTemplate<Thumb>((_, _) => BuildThumb());
            track.Thumb = thumb;

            return grid;
        }

        /// <summary>
        /// Both bars share one builder, so they differ only by the Background of the RepeatButton
        /// that hosts them.
        /// </summary>
        public static Control BuildDecreaseBar()
        {
            return BuildTrackBar();
        }

        public static Control BuildIncreaseBar()
        {
            return BuildTrackBar();
        }

        public static Control BuildThumb()
        {
            var border = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderBrush = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(14)
            };
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            return border;
        }

        /// <summary>
        /// Build_10 through Build_13 are identical, each returning a TextBlock bound to
        /// propertyPath.
        /// </summary>
        public static Control Build_10(string propertyPath)
        {
            return BuildBoundTextBlock(propertyPath);
        }

        public static Control Build_11(string propertyPath)
        {
            return BuildBoundTextBlock(propertyPath);
        }

        public static Control Build_12(string propertyPath)
        {
            return BuildBoundTextBlock(propertyPath);
        }

        public static Control Build_13(string propertyPath)
        {
            return BuildBoundTextBlock(propertyPath);
        }

        private static Control BuildTrackBar()
        {
            var border = new Border
            {
                Width = 5,
                HorizontalAlignment = HorizontalAlignment.Center,
                CornerRadius = new CornerRadius(4)
            };
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
            return border;
        }

        private static Control BuildBoundTextBlock(string propertyPath)
        {
            var textBlock = new TextBlock();
            // With no source given, the path resolves against the TextBlock's inherited
            // DataContext.
            textBlock.Bind(TextBlock.TextProperty, new Binding(propertyPath));
            return textBlock;
        }

        private static void AddAccentStyles<T>(StyledElement element) where T : StyledElement
        {
            // The style sits in the element's own Styles and matches type T, so it applies to the
            // element itself.
            element.Styles.Add(new Style(x => x.OfType<T>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("PrimaryAccentColor"))
                }
            });
            // It is added after the first style so that, when both match, the secondary colour
            // takes precedence.
            element.Styles.Add(new Style(x => x.Class("Themed").Class("Mirrored").Descendant().OfType<T>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SecondaryAccentColor"))
                }
            });
        }
    }
}
