using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Helpers;

/// <summary>
/// Pruning trims only from the front, so timestamps must be added in nondecreasing order for the
/// window to hold.
/// </summary>
public class SlidingWindowFlightData(TimeSpan maxWindowSize)
{
    private readonly LinkedList<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> values = new();

    public void Clear()
    {
        values.Clear();
    }

    public void Add(TimeSpan runningTime, DateTime timestamp, FlightData flightData)
    {
        // Add the new value
        values.AddLast((runningTime, timestamp, flightData));
        
        // Remove old values outside the window
        RemoveOldValues(runningTime);
    }
    
    /// <summary>
    /// An entry exactly maxWindowSize old is kept, and only strictly older ones are removed.
    /// </summary>
    private void RemoveOldValues(TimeSpan currentTime)
    {
        // Remove values that are older than the maximum window size
        while (values.Count > 0 && currentTime - values.First!.Value.runningTime > maxWindowSize)
        {
            values.RemoveFirst();
        }
    }

    public (TimeSpan runningTime, DateTime timestamp, FlightData flightData)? GetValueFrom(TimeSpan timeAgo)
    {
        // Returns the oldest entry within timeAgo, or null when the buffer is empty or does not
        // reach back that far.
        return GetValuesInWindow(timeAgo)?[0];
    }

    public List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)>? GetValuesInWindow(TimeSpan windowSize, bool allowSmallerWindow = false)
    {
        if (values.Count == 0)
        {
            return null;
        }
        
        var latestTime = values.Last!.Value.runningTime;

        // Define the cutoff time for the desired window size
        var cutoffTime = latestTime - windowSize;

        // Filter values that fall within the requested window size
        var filtered = values.Where(v => v.runningTime >= cutoffTime).ToList();

        var oldestValue = values.First;

        if (oldestValue == null)
        {
            return null;
        }
        
        // Null unless the oldest stored entry reaches back to the cutoff. With allowSmallerWindow
        // set, whatever lies inside is returned instead.
        return oldestValue.Value.runningTime > cutoffTime && allowSmallerWindow == false ? null : filtered;
    }
}
