using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Services;
using LogLevel = Seltera.Pegasus.Models.Enums.LogLevel;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsLogViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly IDiagnosticRecordingService diagnosticRecordingService;

    public LogLevel[] LogLevels { get; } = Enum.GetValues<LogLevel>();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private LogLevel selectedLogLevel;

    public string LogFilePath => Program.LogFilePath;

    public SettingsLogViewModel()
    {
        // The services stay null, so the commands would throw on this instance.
        logger = null!;
        diagnosticRecordingService = null!;
        selectedLogLevel = LogLevel.Information;
    }

    /// <summary>
    /// NavigationService calls no Load for this page, so the stored level is read once here.
    /// </summary>
    public SettingsLogViewModel(ILogger<SettingsLogViewModel> logger, IDiagnosticRecordingService diagnosticRecordingService)
    {
        this.logger = logger;
        this.diagnosticRecordingService = diagnosticRecordingService;
        selectedLogLevel = SettingsService.LogLevel;
    }

    [RelayCommand]
    private Task OpenLogFileLocation() => LauncherHelper.OpenDirectoryAsync(Path.GetDirectoryName(LogFilePath)!);

    /// <summary>
    /// Records the flight data into a CSV file in the log folder until the program ends.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartDiagnosticRecording))]
    private void StartDiagnosticRecording()
    {
        logger.LogInformation("Start diagnostic recording");
        diagnosticRecordingService.Start(Path.GetDirectoryName(LogFilePath)!);
        StartDiagnosticRecordingCommand.NotifyCanExecuteChanged();
    }

    private bool CanStartDiagnosticRecording() => !diagnosticRecordingService.IsRunning;

    /// <summary>
    /// Stores the level and applies it to the running logger at once.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        SettingsService.LogLevel = SelectedLogLevel;
        SettingsService.SaveLogLevel();
        Program.LevelSwitch.MinimumLevel = (Serilog.Events.LogEventLevel)SelectedLogLevel;
        logger.LogInformation("Log level set to {LogLevel}", SelectedLogLevel);

        SaveCommand.NotifyCanExecuteChanged();
    }

    private bool CanSave() => SelectedLogLevel != SettingsService.LogLevel;
}
