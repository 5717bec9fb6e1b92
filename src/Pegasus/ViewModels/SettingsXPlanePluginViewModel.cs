/*
 * Builds and maintains the list of X-Plane installs shown on the plugin settings page, where each
 * row pairs a folder with its version tag and plugin install state. RefreshInstalls merges
 * installs found by the locator with folders recorded in settings and replaces Installs with the
 * new collection. The install, repair, dismiss and browse commands write an
 * XPlanePluginInstallRecord through the settings service and save it, then rescan or patch the
 * list. A row is offered for install only while it is not installed or outdated and its record was
 * not dismissed at the running Pegasus version.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Simulator.XPlaneInterface.Plugin.Install;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Enums;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsXPlanePluginViewModel : ViewModelBase
{
    /// <summary>
    /// These services are set only by the injected constructor.
    /// </summary>
    private readonly ILogger _logger;
    private readonly IXPlaneInstallLocator _installLocator;
    private readonly IXPlanePluginInstaller _installer;
    private readonly IBundledPluginSource _bundledPluginSource;
    private readonly ISettingsService _settingsService;
    private readonly IVersionService _versionService;
    private readonly Services.IFileSystem _fileSystem;

    /// <summary>
    /// RefreshInstalls swaps in a whole new collection, while RegisterPickedInstall edits it in
    /// place, so bound views must follow both property and collection changes.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<XPlanePluginInstallRow> _installs = new();

    /// <summary>
    /// Holds the latest outcome or error text for the user; each action overwrites it.
    /// </summary>
    [ObservableProperty]
    private string? _statusMessage;

    // Required for design-time previewing
    public SettingsXPlanePluginViewModel() { }

    public SettingsXPlanePluginViewModel(
        ILogger<SettingsXPlanePluginViewModel> logger,
        IXPlaneInstallLocator installLocator,
        IXPlanePluginInstaller installer,
        IBundledPluginSource bundledPluginSource,
        ISettingsService settingsService,
        IVersionService versionService,
        Services.IFileSystem fileSystem)
    {
        _logger = logger;
        _installLocator = installLocator;
        _installer = installer;
        _bundledPluginSource = bundledPluginSource;
        _settingsService = settingsService;
        _versionService = versionService;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Shows the page by triggering a fresh scan.
    /// </summary>
    public void Load()
    {
        RefreshInstalls();
    }

    private void RefreshInstalls()
    {
        // Built locally and assigned once at the end, so rows gathered before an exception are
        // still published.
        var rows = new ObservableCollection<XPlanePluginInstallRow>();
        try
        {
            foreach (var install in _installLocator.FindInstalls())
            {
                var state = _installer.GetState(install.Path);
                rows.Add(new XPlanePluginInstallRow(install.Path, install.Version, state, Describe(install.Version, state)));
            }

            // Settings records cover folders picked by hand or installed earlier that the locator
            // did not return.
            foreach (var record in _settingsService.GetXPlanePluginInstalls())
            {
                // Found installs win over records; a record for "C:\X-Plane 12" is skipped when
                // the locator already returned "c:\x-plane 12".
                if (rows.Any(r => string.Equals(r.Path, record.InstallPath, StringComparison.OrdinalIgnoreCase)))
                    continue;

                // A record whose folder no longer validates is hidden from the list but stays in
                // settings.
                if (!XPlaneInstallValidator.IsValidRoot(_fileSystem, record.InstallPath))
                    continue;

                // The tag is derived again from the folder's last path segment rather than read
                // from the stored record.
                var tag = XPlaneInstallValidator.TagFromFolderName(Path.GetFileName(record.InstallPath));
                var state = _installer.GetState(record.InstallPath);
                rows.Add(new XPlanePluginInstallRow(record.InstallPath, tag, state, Describe(tag, state)));
            }
        }
        catch (Exception e)
        {
            // Any exception from the locator, installer or settings ends the whole scan, and later
            // successful scans do not reset StatusMessage.
            _logger.LogWarning(e, "X-Plane install discovery failed");
            StatusMessage = "Couldn't scan for X-Plane installs on this computer.";
        }

        Installs = rows;
    }

    /// <summary>
    /// Joins a version label and a state label, so XP12 with Outdated gives "X-Plane 12 — update
    /// available"; unlisted values fall back to the generic texts.
    /// </summary>
    private static string Describe(XPlaneVersionTag version, PluginInstallState state)
    {
        var versionText = version switch
        {
            XPlaneVersionTag.XP11 => "X-Plane 11 (requires 11.50+, beta)",
            XPlaneVersionTag.XP12 => "X-Plane 12",
            _ => "X-Plane (requires 11.50+)",
        };
        var stateText = state switch
        {
            PluginInstallState.NotInstalled => "not installed",
            PluginInstallState.Ok => "up to date",
            PluginInstallState.Outdated => "update available",
            PluginInstallState.NeedsRepair => "needs repair",
            _ => "unknown",
        };
        return $"{versionText} — {stateText}";
    }

    /// <summary>
    /// Receives the row as the command parameter; a null row does nothing.
    /// </summary>
    [RelayCommand]
    private async Task InstallOrUpdate(XPlanePluginInstallRow? row)
    {
        if (row is null) return;
        var confirm = await MessageBoxHelper.ShowConfirmBox(
            "Install X-Plane plugin",
            $"Install the Pegasus plugin into:\n{row.Path}\n\nX-Plane must be restarted to finish loading it. Continue?",
            ButtonEnum.YesNo,
            Icon.None);
        if (confirm != MsBox.Avalonia.Enums.ButtonResult.Yes) return;

        // PerformInstall is synchronous, so the install and rescan finish before this command's
        // task completes.
        PerformInstall(row);
    }

    /// <summary>
    /// Follows the same flow as InstallOrUpdate, because a repair is a full reinstall into the same
    /// folder.
    /// </summary>
    [RelayCommand]
    private async Task Repair(XPlanePluginInstallRow? row)
    {
        if (row is null) return;
        var confirm = await MessageBoxHelper.ShowConfirmBox(
            "Repair X-Plane plugin",
            $"Reinstall the Pegasus plugin into:\n{row.Path}\n\nContinue?",
            ButtonEnum.YesNo,
            Icon.None);
        if (confirm != MsBox.Avalonia.Enums.ButtonResult.Yes) return;

        PerformInstall(row);
    }

    /// <summary>
    /// Installs without asking. On success it upserts and saves the record for the path, and the
    /// list is rescanned either way so the row shows the resulting state.
    /// </summary>
    internal InstallOutcome PerformInstall(XPlanePluginInstallRow row)
    {
        var outcome = _installer.Install(row.Path);
        StatusMessage = outcome.Message;

        if (outcome.Succeeded)
        {
            // The record is read before it is overwritten so that an earlier DismissedAtVersion
            // survives the install.
            var existing = _settingsService.GetXPlanePluginInstall(row.Path);
            _settingsService.SetXPlanePluginInstall(new XPlanePluginInstallRecord
            {
                InstallPath = row.Path,
                XPlaneVersionTag = row.Version.ToString(),
                InstalledPluginVersion = PluginBundledVersionForSettings(),
                DismissedAtVersion = existing?.DismissedAtVersion,
            });
            _settingsService.SaveSettings();
        }

        RefreshInstalls();
        return outcome;
    }

    private static string? PluginBundledVersionForSettings()
    {
        return null;
    }

    /// <summary>
    /// Stores the running Pegasus version as the dismissal, which stops offers for this row until
    /// that version changes; the stored plugin version is kept and the list is not rescanned.
    /// </summary>
    [RelayCommand]
    private void Dismiss(XPlanePluginInstallRow? row)
    {
        if (row is null) return;
        var existing = _settingsService.GetXPlanePluginInstall(row.Path);
        _settingsService.SetXPlanePluginInstall(new XPlanePluginInstallRecord
        {
            InstallPath = row.Path,
            XPlaneVersionTag = row.Version.ToString(),
            InstalledPluginVersion = existing?.InstalledPluginVersion,
            DismissedAtVersion = _versionService.PegasusVersion,
        });
        _settingsService.SaveSettings();
        StatusMessage = "Dismissed — you can install later from here.";
    }

    /// <summary>
    /// Checks the current Installs without rescanning and returns true on the first row that is not
    /// installed or outdated and whose record was not dismissed at the running version.
    /// </summary>
    internal bool ShouldOffer()
    {
        foreach (var row in Installs)
        {
            var actionable = row.State == PluginInstallState.NotInstalled || row.State == PluginInstallState.Outdated;
            if (!actionable) continue;
            var record = _settingsService.GetXPlanePluginInstall(row.Path);
            if (record?.DismissedAtVersion == _versionService.PegasusVersion) continue;
            return true;
        }
        return false;
    }

    [RelayCommand]
    private async Task OfferInstallIfNeeded()
    {
        // Rescans first so the check uses the current disk state; the loop below repeats
        // ShouldOffer's test to find that row.
        RefreshInstalls();
        if (!ShouldOffer()) return;

        // Only the first actionable row that is not dismissed for this version is offered per call.
        foreach (var row in Installs)
        {
            var actionable = row.State == PluginInstallState.NotInstalled || row.State == PluginInstallState.Outdated;
            if (!actionable) continue;
            if (_settingsService.GetXPlanePluginInstall(row.Path)?.DismissedAtVersion == _versionService.PegasusVersion) continue;
            // This still asks for confirmation, and answering No does not dismiss, so the next
            // call offers the same row again.
            await InstallOrUpdate(row);
            return;
        }
    }

    [RelayCommand]
    private async Task BrowseForInstall()
    {
        // Works only under the classic desktop lifetime; anywhere else the command quietly
        // returns.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;
        var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
        if (topLevel is null) return;

        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Select your X-Plane folder",
            AllowMultiple = false,
        });
        // Cancelling yields an empty list, and AllowMultiple is false, so otherwise exactly one
        // folder comes back.
        if (folders.Count != 1) return;
        // Normalised to a full local path before it is validated, stored and compared.
        RegisterPickedInstall(Path.GetFullPath(folders[0].Path.LocalPath));
    }

    /// <summary>
    /// Validates the folder, upserts its record while keeping the plugin version and dismissal, and
    /// saves. It then replaces or appends a single row instead of rescanning.
    /// </summary>
    internal void RegisterPickedInstall(string path)
    {
        // An invalid folder leaves both settings and the list untouched.
        if (!XPlaneInstallValidator.IsValidRoot(_fileSystem, path))
        {
            StatusMessage = "That folder is not an X-Plane installation (no Resources/plugins or X-Plane executable).";
            return;
        }

        var tag = XPlaneInstallValidator.TagFromFolderName(Path.GetFileName(path));
        var existing = _settingsService.GetXPlanePluginInstall(path);
        _settingsService.SetXPlanePluginInstall(new XPlanePluginInstallRecord
        {
            InstallPath = path,
            XPlaneVersionTag = tag.ToString(),
            InstalledPluginVersion = existing?.InstalledPluginVersion,
            DismissedAtVersion = existing?.DismissedAtVersion,
        });
        _settingsService.SaveSettings();

        var state = _installer.GetState(path);
        var newRow = new XPlanePluginInstallRow(path, tag, state, Describe(tag, state));

        for (var i = 0; i < Installs.Count; i++)
        {
            // Matched ignoring case, as discovery does, so the same folder in other casing replaces its row.
            if (string.Equals(Installs[i].Path, path, StringComparison.OrdinalIgnoreCase))
            {
                Installs[i] = newRow;
                return;
            }
        }

        Installs.Add(newRow);
    }

    /// <summary>
    /// Opens the bundled plugin folder for the named platform in the host's file opener. The name
    /// is parsed ignoring case, and an unknown name does nothing.
    /// </summary>
    [RelayCommand]
    private void RevealPluginForOs(string? targetOs)
    {
        if (!Enum.TryParse<XPlaneTargetOs>(targetOs, true, out var target)) return;
        var folder = _bundledPluginSource.GetPluginFolder(target);
        if (folder is null)
        {
            StatusMessage = "The bundled plugin for that platform was not found.";
            return;
        }

        try
        {
            // The opener is chosen by the OS running Pegasus, not by the target platform.
            var (fileName, args) = OperatingSystem.IsWindows()
                ? ("explorer.exe", new[] { folder })
                : OperatingSystem.IsMacOS()
                    ? ("open", new[] { folder })
                    : ("xdg-open", new[] { folder });

            // ArgumentList passes the folder as one argument, so spaces in the path need no
            // quoting; args[^1] is the folder, its only element.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName)
            {
                ArgumentList = { args[^1] },
                UseShellExecute = false,
            });
            StatusMessage = $"Opened the plugin folder for {target}. Copy PegasusPlugin/ into that machine's Resources/plugins/ and restart X-Plane.";
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Revealing the bundled plugin folder failed");
            // Shows the path instead, so the user can open the folder by hand.
            StatusMessage = "Could not open the folder. It is at: " + folder;
        }
    }
}
