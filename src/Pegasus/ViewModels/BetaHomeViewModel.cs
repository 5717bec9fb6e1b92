/*
 * Backs a beta welcome screen: the injecting constructor reads a bundled markdown asset into
 * Notes, falling back to empty text with a logged warning if reading fails. Continue hands control
 * to whatever callback the host assigned to OnContinue. OpenSettingsUpdates delegates to the
 * navigation service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class BetaHomeViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly INavigationService navigationService;

    [ObservableProperty]
    private string notes;

    public Action? OnContinue { get; set; }

    public BetaHomeViewModel()
    {
        logger = null!;
        navigationService = null!;
        notes = string.Empty;
    }

    public BetaHomeViewModel(ILogger<BetaHomeViewModel> logger, INavigationService navigationService)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        // The logger must be assigned before this call, because LoadNotes logs through it when the
        // asset cannot be read.
        notes = LoadNotes();
    }

    private string LoadNotes()
    {
        try
        {
            using var stream = Avalonia.Platform.AssetLoader.Open(new Uri("avares://Pegasus/Assets/beta-testing-notes.md"));
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not load bundled beta testing notes");
            return string.Empty;
        }
    }

    [RelayCommand]
    private void Continue()
    {
        // Does nothing when no callback has been set.
        OnContinue?.Invoke();
    }

    [RelayCommand]
    private void OpenSettingsUpdates()
    {
        navigationService.OpenSettingsUpdates();
    }
}
