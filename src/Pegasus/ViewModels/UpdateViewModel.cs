using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Services;
using Velopack;

namespace Seltera.Pegasus.ViewModels;

public partial class UpdateViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    private readonly MainWindowViewModel mainWindowViewModel;

    [ObservableProperty]
    private string newVersion;

    public UpdateViewModel()
    {
        // The services stay null, so UpdateApplication would throw on this instance.
        logger = null!;
        settingsService = null!;
        mainWindowViewModel = null!;
        newVersion = "2.0.0";
    }

    public UpdateViewModel(ILogger<UpdateViewModel> logger, ISettingsService settingsService, MainWindowViewModel mainWindowViewModel)
    {
        this.logger = logger;
        this.settingsService = settingsService;
        this.mainWindowViewModel = mainWindowViewModel;
        newVersion = "";
    }

    /// <summary>
    /// Downloads the newer release and restarts into it. If that fails, the current version starts
    /// as it does when no update is found, and the user is told why.
    /// </summary>
    public async Task UpdateApplication()
    {
        try
        {
            var updateManager = new UpdateManager(settingsService.UpdateUrl);
            var update = await updateManager.CheckForUpdatesAsync() ?? throw new InvalidOperationException("The new version is no longer available");
            NewVersion = update.TargetFullRelease.Version.ToString();

            await updateManager.DownloadUpdatesAsync(update);
            updateManager.ApplyUpdatesAndRestart(update);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Update failed");
            mainWindowViewModel.StartServices();
            mainWindowViewModel.OpenStartupView();

            await MessageBoxHelper.ShowWarningBox("Update failed", $"The new version could not be installed: {e.Message}\n\nPegasus continues with the current version.");
        }
    }
}
