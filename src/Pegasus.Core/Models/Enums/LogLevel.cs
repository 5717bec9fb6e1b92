/*
 * Lists log severities in ascending order, from Verbose to Fatal.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum LogLevel
{
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}
