using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The page shown beside the navigation; NavigationService sets it.
    /// </summary>
    [ObservableProperty]
    private ViewModelBase? settingsPageView;

    public SettingsNavigationViewModel Navigation { get; }

    public SettingsViewModel()
    {
        Navigation = new SettingsNavigationViewModel();
    }

    public SettingsViewModel(SettingsNavigationViewModel navigation)
    {
        Navigation = navigation;
    }
}
