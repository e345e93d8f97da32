/*
 * Shows a message in a window bound to itself, raising a change notification when the text
 * changes, and closes when its button is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.ComponentModel;

namespace ShowerManagerv3.Views;

public partial class Warning : Window, INotifyPropertyChanged
{
    private string _warningText;

    public new event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// For the XAML compiler, which needs a parameterless constructor.
    /// </summary>
    public Warning() : this(string.Empty)
    {
    }

    public Warning(string message)
    {
        InitializeComponent();
        WarningText = message;
        // Set after WarningText, so the binding reads the message when it attaches, without
        // needing the event.
        DataContext = this;
    }

    public string WarningText
    {
        get => _warningText;
        set
        {
            // Assigning equal text raises no event.
            if (_warningText == value)
                return;
            _warningText = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarningText)));
        }
    }
    private void Button_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
