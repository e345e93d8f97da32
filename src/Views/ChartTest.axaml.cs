/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using LiveChartsCore.Painting;
using Avalonia.Media;

namespace ShowerManagerv3.Views;

public partial class ChartTest : UserControl
{
    public ChartTest()
    {
        InitializeComponent();

       
    }
}
