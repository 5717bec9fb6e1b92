/*
 * Checks for, downloads and applies Velopack updates from the configured update URL, and switches
 * the install between release channels. Each operation creates a new UpdateManager. Checks,
 * downloads and channel switches hold a one-slot semaphore, so they run one at a time. Exceptions
 * are logged and returned as false or Failed instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public class UpdateService : IUpdateService
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    /// <summary>
    /// Only one slot exists, so waiters queue until the running operation releases it in its
    /// finally block.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);

    public UpdateService(ILogger<UpdateService> logger, ISettingsService settingsService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
    }

    /// <summary>
    /// A new manager is built on every call, so a changed UpdateUrl setting takes effect on the
    /// next operation.
    /// </summary>
    private UpdateManager Manager() => new(settingsService.UpdateUrl);

    /// <summary>
    /// The locator is checked first, so a run outside a Velopack install reports false without
    /// consulting a manager.
    /// </summary>
    public bool IsInstalled => VelopackLocator.IsCurrentSet && Manager().IsInstalled;

    public string? InstalledChannel => VelopackLocator.IsCurrentSet ? VelopackLocator.Current.Channel : null;

    public ChannelState CurrentChannel => ChannelTargeting.ParseState(InstalledChannel);

    public async Task<bool> CheckForUpdatesAsync()
    {
        await this.gate.WaitAsync();
        try
        {
            var update = await Manager().CheckForUpdatesAsync();
            // Both a null update and a caught exception return false, so a caller can't tell "up
            // to date" from "check failed".
            return update != null;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Update check failed");
            return false;
        }
        finally
        {
            this.gate.Release();
        }
    }

    public async Task<bool> DownloadAndApplyAsync(Action<string>? onVersion = null, Action<int>? progress = null)
    {
        await this.gate.WaitAsync();
        try
        {
            var mgr = Manager();
            var update = await mgr.CheckForUpdatesAsync();

            if (update is null)
            {
                this.logger.LogInformation("Already running the latest version");
                return false;
            }

            // The target version is reported before the download starts, so a caller can show it
            // while progress comes in.
            onVersion?.Invoke(update.TargetFullRelease.Version.ToString());
            await mgr.DownloadUpdatesAsync(update, progress);
            // This exits and restarts into the new version, so on success the true result may
            // never reach the caller.
            mgr.ApplyUpdatesAndRestart(update);
            return true;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Updater error");
            return false;
        }
        finally
        {
            this.gate.Release();
        }
    }

    public async Task<ChannelSwitchResult> SwitchChannelAsync(ReleaseChannel target, Action<int>? progress = null)
    {
        // These checks run before the gate is taken, so they return at once without waiting for
        // another operation.
        if (!IsInstalled)
            return ChannelSwitchResult.NotInstalled;

        var targetChannel = ChannelTargeting.DeriveTargetChannel(InstalledChannel, target);
        if (targetChannel == null)
        {
            this.logger.LogError("Cannot derive target channel from installed channel '{Channel}'", InstalledChannel);
            return ChannelSwitchResult.Failed;
        }

        await this.gate.WaitAsync();
        try
        {
            // AllowVersionDowngrade lets the switch install a target whose version is lower than
            // the installed one.
            var mgr = new UpdateManager(settingsService.UpdateUrl, new UpdateOptions
            {
                ExplicitChannel = targetChannel,
                AllowVersionDowngrade = true,
            });

            var update = await mgr.CheckForUpdatesAsync();
            if (update is null)
                return ChannelSwitchResult.NoPackage;

            // A manual stable switch is opting out of beta. Record the installed beta we're
            // leaving behind so the nudge never re-prompts for that build.
            if (target == ReleaseChannel.Stable && mgr.CurrentVersion is { } installedVersion)
            {
                // Only Major.Minor.Patch is stored, so a prerelease version such as 2.4.1 with a
                // beta suffix is recorded as 2.4.1.
                settingsService.LastBetaNudgeVersion = $"{installedVersion.Major}.{installedVersion.Minor}.{installedVersion.Patch}";
                if (!settingsService.SaveSettings())
                    this.logger.LogWarning("Failed to persist beta opt-out marker; the beta nudge may reappear after the switch");
            }

            await mgr.DownloadUpdatesAsync(update, progress);

            // The update is applied only after this process exits. The Shutdown posted to the UI
            // thread ends the app so the apply can go ahead.
            mgr.WaitExitThenApplyUpdates(update.TargetFullRelease);
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Shutdown();
            });
            // Completed means the shutdown is queued, not that it has finished.
            return ChannelSwitchResult.Completed;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Channel switch to {Channel} failed", targetChannel);
            return ChannelSwitchResult.Failed;
        }
        finally
        {
            this.gate.Release();
        }
    }
}
