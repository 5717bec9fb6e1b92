/*
 * Stopwatch driven by an injected TimeProvider. Finished runs accumulate in elapsed, and a
 * non-null startTimestamp marks an open run. Reading Elapsed adds the open run's time without
 * stopping it.
 */
namespace Seltera.Pegasus.Helpers;

public class ElapsedTimeTracker(TimeProvider timeProvider)
{
    private TimeSpan elapsed;
    private long? startTimestamp;
    
    public bool IsRunning => startTimestamp != null;
    public TimeSpan Elapsed 
    {
        get 
        {
            if (startTimestamp != null)
            {
                long timestamp = timeProvider.GetTimestamp();
                
                var currentRun = timeProvider.GetElapsedTime(startTimestamp.Value, timestamp);
                return elapsed + currentRun;
            }
            return elapsed;
        }
    }

    public void Start()
    {
        // Calling Start while already running keeps the first start timestamp, so repeated calls
        // lose no time.
        startTimestamp ??= timeProvider.GetTimestamp();
    }

    public void Stop()
    {
        if (startTimestamp != null)
        {
            long timestamp = timeProvider.GetTimestamp();
            
            elapsed += timeProvider.GetElapsedTime(startTimestamp.Value, timestamp);
            startTimestamp = null;
        }
    }

    public void Reset()
    {
        elapsed = TimeSpan.Zero;
        startTimestamp = null;
    }

    /// <summary>
    /// Clears accumulated time and begins a new run in one step; the tracker is left running from
    /// zero.
    /// </summary>
    public void Restart()
    {
        elapsed = TimeSpan.Zero;
        startTimestamp = timeProvider.GetTimestamp();
    }
}
