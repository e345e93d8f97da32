/*
 * Common base that gives view models CommunityToolkit property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ShowerManagerv3.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
    protected ViewModelBase()
    {
    }
}
