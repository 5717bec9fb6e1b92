using System.Runtime.InteropServices;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Names the operating system for the flight log.
/// </summary>
public static class OperatingSystemDetectionService
{
    public static string GetOperatingSystem()
    {
        return $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})";
    }
}
