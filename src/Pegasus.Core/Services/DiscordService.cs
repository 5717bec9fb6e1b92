/*
 * Keeps a Discord rich presence through a DiscordRpcClient that Connect creates on demand and that
 * Disconnect, a connection failure or disposal tears down. SetPresence and ClearPresence always
 * update the cached presence, but only talk to Discord once the ready event has set isReady. The
 * ready handler then sends whatever is cached, so a presence set before the handshake still
 * appears. Connect returns true at once while a client exists.
 */
using DiscordRPC;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace Seltera.Pegasus.Services;

public class DiscordService(ILogger<DiscordService> logger) : IDiscordService, IDisposable
{
    private readonly ILogger logger = logger;

    private bool disposedValue;

    private DiscordRpcClient? client;

    /// <summary>
    /// Cached presence that survives reconnects; it is created once with the current start time, so
    /// later SetPresence calls change the text without resetting the elapsed time.
    /// </summary>
    private RichPresence? presence;

    /// <summary>
    /// Set only by the ready event and cleared on every teardown, so nothing is sent before the
    /// handshake completes.
    /// </summary>
    private bool isReady;

    public bool Connect()
    {
        if (client != null)
            return true;

        isReady = false;

        client = new DiscordRpcClient("YOUR_DISCORD_APPLICATION_ID");


        // Set the logger
        client.Logger = new DiscordMicrosoftExtensionsLogger(logger) { Level = DiscordRPC.Logging.LogLevel.Trace };

        // Attach to events
        client.OnReady += (sender, e) =>
        {
            logger.LogInformation("Discord RPC: Received ready from user {Username}", e.User.Username);
            isReady = true;
            // send current presence
            if (presence != null && sender is DiscordRpcClient discordRpcClient)
                discordRpcClient.SetPresence(presence);
        };

        client.OnPresenceUpdate += (_, e) =>
        {
            logger.LogDebug("Discord RPC: Presence updated: {PresenceDetails} - {PresenceState}", e.Presence.Details, e.Presence.State);
        };

        client.OnConnectionFailed += Client_OnConnectionFailed;

        var isInitialized = client.Initialize();
        // A failed Initialize leaves no client behind, so a later Connect can retry from scratch.
        if (!isInitialized)
        {
            client.Dispose();
            client = null;
        }
        return isInitialized;
    }

    public void Disconnect()
    {
        client?.Dispose();
        client = null;
        isReady = false;
    }

    private void Client_OnConnectionFailed(object sender, DiscordRPC.Message.ConnectionFailedMessage args)
    {
        // Any exception from clearing is swallowed so the dispose and reset below still run.
        try
        {
            client?.ClearPresence();
        }
        catch (Exception)
        {
        }
        client?.Dispose();
        client = null;
        isReady = false;
    }

    public void SetPresence(string details, string state)
    {
        presence ??= new RichPresence
        {
            Timestamps = Timestamps.Now,
            Type = ActivityType.Playing
        };

        presence.Details = details;
        presence.State = state;

        // Before ready, the values are only stored; the OnReady handler sends them later.
        if (!isReady)
            return;

        if (client == null)
        {
            logger.LogWarning("Discord RPC: Client not initialized");
            return;
        }

        client.SetPresence(presence);
    }

    public void ClearPresence()
    {
        // Dropping the cache means a later ready event sends nothing, and the next SetPresence
        // starts a new timestamp.
        presence = null;

        if (!isReady)
            return;

        if (client == null)
        {
            logger.LogWarning("Discord RPC: Client not initialized");
            return;
        }

        client.ClearPresence();
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing.
        if (!disposedValue)
        {
            if (disposing)
            {
                try
                {
                    client?.ClearPresence();
                }
                catch (Exception)
                {
                }
                client?.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
