/*
 * Provides the changelog settings page with a hard-coded list of release notes, newest first. Each
 * entry's lines are joined with CRLF into one string, so a list such as "Features:" and "- New
 * version" becomes "Features:\r\n- New version".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsChangelogViewModel : ViewModelBase
{
    private readonly ILogger logger;
    /// <summary>
    /// A plain List, so changing its contents raises no notification. Only assigning a new list
    /// through ChangelogList notifies bound views.
    /// </summary>
    [ObservableProperty]
    private List<SettingsChangelogItemViewModel> changelogList;

    /// <summary>
    /// Has no services, so it gives an empty changelog and leaves the logger unassigned.
    /// </summary>
    public SettingsChangelogViewModel()
    {
        logger = null!;

        changelogList = new List<SettingsChangelogItemViewModel>();
    }

    public SettingsChangelogViewModel(ILogger<SettingsChangelogViewModel> logger)
    {
        this.logger = logger;

        // The empty strings in the line lists become blank lines after the join, which separates
        // the Features and Fixes sections in each entry.
        changelogList = new List<SettingsChangelogItemViewModel>
        {
            new SettingsChangelogItemViewModel("2.0.3", string.Join("\r\n", new List<string>
            {
                "Features:",
                "- Support for more addons",
                "- Prevent using old versions of FSUIPC",
                "- Warning when using XPUIPC",
                "",
                "Fixes:",
                "- Use correct time format for server time in log",
            })),
            new SettingsChangelogItemViewModel("2.0.2", string.Join("\r\n", new List<string>
            {
                "Features:",
                "- Support for more addons",
                "",
                "Fixes:",
                "- Handle exception when playing test sound",
            })),
            new SettingsChangelogItemViewModel("2.0.1", string.Join("\r\n", new List<string>
            {
                "Features:",
                "- Send logs with more precise timestamp",
                "- Support for more addons",
                "",
                "Fixes:",
                "- Handle exception during initialization of playback device",
                "- Corrected OS names for macOS and Linux",
                "- Prevent crash with X-Plane UDP connection in case of a sim issue",
            })),
            new SettingsChangelogItemViewModel("2.0.0", string.Join("\r\n", new List<string>
            {
                "Features:",
                "- New version",
            }))
        };
    }
}
