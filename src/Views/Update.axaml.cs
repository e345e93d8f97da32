/*
 * Defines a window whose constructor does nothing beyond loading its markup layout.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;

namespace ShowerManagerv3.Views;

public partial class Update : Window
{
    public Update()
    {
        InitializeComponent();
    }
}
