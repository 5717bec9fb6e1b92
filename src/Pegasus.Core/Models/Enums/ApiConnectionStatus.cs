/*
 * Lists the states the API connection can be in, including Upload.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum ApiConnectionStatus
{
    Error,
    NotConnected,
    Connected,
    Upload
}
