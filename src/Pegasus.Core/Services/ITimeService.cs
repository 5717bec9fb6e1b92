using System;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Time source, wrapped so it can be replaced in tests.
/// </summary>
public interface ITimeService
{
    /// <summary>
    /// Returns the current UTC time.
    /// </summary>
    DateTime GetDateTimeNowUtc();

    /// <summary>
    /// Starts a timer for smaller time intervals.
    /// </summary>
    void StartTimer();
}
