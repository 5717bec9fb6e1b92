/*
 * Holds one changelog entry for display: a version label and its multi-line change text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsChangelogItemViewModel : ViewModelBase
{
    [ObservableProperty]
    private string version;
    [ObservableProperty]
    private string changelog;

    public SettingsChangelogItemViewModel(string version, string changelog)
    {
        this.version = version;
        this.changelog = changelog;
    }
}
