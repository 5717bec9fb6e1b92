/*
 * Immutable event data for API connection status. The status-only constructor leaves File and
 * BytesDownloaded null, and the other constructor also sets the download details.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Models.Events;

public class ApiConnectionEventArgs : EventArgs
{
    public ApiConnectionStatus Status { get; }
    public string File { get; }
    public long? BytesDownloaded { get; }

    public ApiConnectionEventArgs(ApiConnectionStatus status)
    {
        Status = status;
    }

    public ApiConnectionEventArgs(ApiConnectionStatus status, string file, long? bytesDownloaded)
    {
        Status = status;
        File = file;
        BytesDownloaded = bytesDownloaded;
    }
}
