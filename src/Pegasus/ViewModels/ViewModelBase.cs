using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltera.Pegasus.ViewModels;

/// <summary>
/// Base of every page view model; the view locator finds a view by the view model's name.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
