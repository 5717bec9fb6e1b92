/*
 * Edits the simulator connection settings. Load copies the stored values into the properties, each
 * property change re-checks CanSave, and Save writes the values through the settings service. Each
 * pair of booleans maps to one connection type per simulator. The IP and port text are normalised
 * by the private Ip and Port properties, which both CanSave and Save use.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsSimulatorViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool useSimConnect;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool useFsuipc;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool useXPlaneUdp;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool useXpuipc;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool useXPlaneMulticast;

    /// <summary>
    /// Empty means the default 127.0.0.1.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string? xPlaneIpAddress;

    /// <summary>
    /// Text of the TextBox, parsed on Save; empty means the default 49000.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string? xPlanePort;

    /// <summary>
    /// This instance shows FSUIPC and UDP selected, as Load does for any stored type other than
    /// SimConnect or XPUIPC; its services are null, so Load and Save would throw.
    /// </summary>
    public SettingsSimulatorViewModel()
    {
        logger = null!;
        settingsService = null!;
        useFsuipc = true;
        useXPlaneUdp = true;
    }

    public SettingsSimulatorViewModel(ILogger<SettingsSimulatorViewModel> logger, ISettingsService settingsService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
    }

    public void Load()
    {
        UseSimConnect = settingsService.GetMsFsConnectionType() == SimulatorConnectionType.SimConnect;
        // Each pair is set as opposites, so exactly one option per simulator is checked after
        // loading.
        UseFsuipc = !UseSimConnect;
        UseXpuipc = settingsService.GetXPlaneConnectionType() == SimulatorConnectionType.Xpuipc;
        UseXPlaneUdp = !UseXpuipc;
        UseXPlaneMulticast = settingsService.UseXPlaneMulticast;
        XPlaneIpAddress = settingsService.XPlaneIp;
        // A null stored port shows as null text, which Port reads as no port.
        XPlanePort = settingsService.XPlanePort?.ToString();
    }

    /// <summary>
    /// Stored and written at once; the connection service reads them on its next attempt.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        settingsService.SetMsFsConnectionType(MsFsConnectionType);
        settingsService.SetXPlaneConnectionType(XPlaneConnectionType);
        settingsService.UseXPlaneMulticast = UseXPlaneMulticast;
        settingsService.XPlaneIp = Ip;
        settingsService.XPlanePort = Port;
        settingsService.SaveSettings();
        logger.LogInformation("Simulator settings saved: {MsFs}, {XPlane}, {Ip}:{Port}", MsFsConnectionType, XPlaneConnectionType, Ip, Port);

        SaveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Refused while the IP or the port is not valid; enabled while anything differs from storage.
    /// </summary>
    private bool CanSave()
    {
        // An IP that is set but does not parse, or port text that is not blank but gives no valid
        // port, disables Save; for example, "65536" or "abc" make Port null.
        if ((Ip != null && !IPAddress.TryParse(Ip, out _)) || (!string.IsNullOrWhiteSpace(XPlanePort) && Port == null))
        {
            return false;
        }

        // Compares the normalised values, so a whitespace-only field matches a null stored value
        // and does not enable Save.
        return settingsService.GetMsFsConnectionType() != MsFsConnectionType ||
            settingsService.GetXPlaneConnectionType() != XPlaneConnectionType ||
            settingsService.UseXPlaneMulticast != UseXPlaneMulticast ||
            settingsService.XPlaneIp != Ip ||
            settingsService.XPlanePort != Port;
    }

    private SimulatorConnectionType MsFsConnectionType => UseSimConnect ? SimulatorConnectionType.SimConnect : SimulatorConnectionType.Fsuipc;
    private SimulatorConnectionType XPlaneConnectionType => UseXpuipc ? SimulatorConnectionType.Xpuipc : SimulatorConnectionType.XPlaneUdp;
    /// <summary>
    /// Whitespace-only text counts as no IP; otherwise surrounding spaces are trimmed before the
    /// value is parsed and stored.
    /// </summary>
    private string? Ip => string.IsNullOrWhiteSpace(XPlaneIpAddress) ? null : XPlaneIpAddress.Trim();
    /// <summary>
    /// Accepts 1 to 65535. MinPort is 0 and is excluded, so "0" gives null, as does any non-number;
    /// "49000" gives 49000.
    /// </summary>
    private int? Port => int.TryParse(XPlanePort, out var port) && port is > IPEndPoint.MinPort and <= IPEndPoint.MaxPort ? port : null;
}
