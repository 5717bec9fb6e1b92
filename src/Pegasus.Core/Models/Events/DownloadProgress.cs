/*
 * Mutable progress record for one file download; both flags start false.
 */
namespace Seltera.Pegasus.Models.Events;

public class DownloadProgress
{
    public string File { get; set; }
    public long? CurrentBytesDownloaded { get; set; }
    public bool IsCompleted { get; set; }
    public bool IsFailed { get; set; }
}
