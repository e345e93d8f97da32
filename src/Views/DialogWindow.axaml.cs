/*
 * Shows a confirmation window with a caller-supplied message and title, whose Yes, No and Cancel
 * buttons each close the window and pass the matching DialogResult as its result.
 */
using Avalonia.Controls;

namespace ShowerManagerv3.Views;
public enum DialogResult { Cancel, Yes, No }

public partial class DialogWindow : Window
{
    public DialogWindow(string message, string title = "Confirm")
    {
        // Must run before the message is set, because it loads MessageTextBlock from the markup.
        InitializeComponent();
        Title = title;
        MessageTextBlock.Text = message;

        Closing += (sender, args) =>
        {
        };
    }

    private void YesButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => Close(DialogResult.Yes);

    private void NoButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => Close(DialogResult.No);

    private void CancelButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => Close(DialogResult.Cancel);
}
