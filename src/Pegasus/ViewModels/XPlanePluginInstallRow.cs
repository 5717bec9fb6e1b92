namespace Seltera.Pegasus.ViewModels;

/// <summary>
/// Install/Update and Dismiss are offered for the same states, Absent and Outdated, while Repair is
/// offered only for UpToDate and UnknownInstalled, so no state offers both. ActionLabel reads
/// "Update" for every state except Absent.
/// </summary>
public sealed record XPlanePluginInstallRow(
    string Path,
    Simulator.XPlaneInterface.Plugin.Install.XPlaneVersionTag Version,
    Simulator.XPlaneInterface.Plugin.Install.PluginInstallState State,
    string Description)
{
    /// <summary>Whether the row offers the Install or Update action.</summary>
    public bool CanInstallOrUpdate =>
        State is Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.Absent
              or Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.Outdated;

    /// <summary>Whether the row offers the Repair action.</summary>
    public bool CanRepair =>
        State is Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.UpToDate
              or Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.UnknownInstalled;

    /// <summary>Whether the row surfaces the Dismiss affordance.</summary>
    public bool CanDismiss =>
        State is Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.Absent
              or Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.Outdated;

    /// <summary>Action label — "Install" or "Update".</summary>
    public string ActionLabel => State == Simulator.XPlaneInterface.Plugin.Install.PluginInstallState.Absent
        ? "Install"
        : "Update";
}
