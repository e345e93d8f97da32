using System.ComponentModel;
using Avalonia.Controls;

namespace ShowerManagerv3.Views;

public partial class Pods : UserControl, INotifyPropertyChanged
{
}
