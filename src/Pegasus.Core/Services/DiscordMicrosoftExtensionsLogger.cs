/*
 * Adapts the Discord RPC logger interface to a Microsoft.Extensions.Logging logger. Each method
 * drops messages below the configured Level and prefixes the rest with "Discord RPC: ".
 */
namespace Seltera.Pegasus.Services;

using DiscordRPC.Logging;

using Microsoft.Extensions.Logging;

internal class DiscordMicrosoftExtensionsLogger : DiscordRPC.Logging.ILogger
{
    private readonly Microsoft.Extensions.Logging.ILogger logger;

    public DiscordMicrosoftExtensionsLogger(Microsoft.Extensions.Logging.ILogger logger)
    {
        this.logger = logger;
    }

    public void Trace(string message, params object[] args)
    {
        // Filters on this adapter's Level before forwarding. Example: with Level set to Warning,
        // Trace and Info calls return early, while Warning and Error calls are forwarded.
        if (Level > DiscordRPC.Logging.LogLevel.Trace)
        {
            return;
        }

        // The prefix is joined to the message template, so args still fill the message's
        // placeholders.
        this.logger.LogTrace("Discord RPC: " + message, args);
    }

    public void Info(string message, params object[] args)
    {
        if (Level > DiscordRPC.Logging.LogLevel.Info)
        {
            return;
        }

        this.logger.LogDebug("Discord RPC: " + message, args);
    }

    public void Warning(string message, params object[] args)
    {
        if (Level > DiscordRPC.Logging.LogLevel.Warning)
        {
            return;
        }

        this.logger.LogDebug("Discord RPC: " + message, args);
    }

    public void Error(string message, params object[] args)
    {
        if (Level > DiscordRPC.Logging.LogLevel.Error)
        {
            return;
        }

        this.logger.LogDebug("Discord RPC: " + message, args);
    }

    public DiscordRPC.Logging.LogLevel Level { get; set; }
}
