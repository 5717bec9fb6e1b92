/*
 * Keeps time-ordered numeric samples keyed by running time and answers statistics over the most
 * recent span. Add appends each sample, then trims those older than the maximum window, so a
 * requested window longer than that maximum never comes back complete. GetValuesInWindow picks the
 * samples for a span and returns null when the stored history does not reach far enough back.
 * Every statistic builds on GetValuesInWindow and returns null in that case.
 */
namespace Seltera.Pegasus.Helpers;

public class SlidingWindowStatistics
{
    private readonly TimeSpan maxWindowSize;
    /// <summary>
    /// Each tuple is (running time, wall-clock timestamp, value). Samples must be added in
    /// non-decreasing running time, because trimming only checks the front and windows treat the
    /// last entry as now.
    /// </summary>
    private readonly LinkedList<(TimeSpan, DateTime, double)> values = new();
    
    public SlidingWindowStatistics(TimeSpan maxWindowSize)
    {
        this.maxWindowSize = maxWindowSize;
    }

    public void Clear()
    {
        values.Clear();
    }

    public void Add(TimeSpan runningTime, DateTime timestamp, double value)
    {
        // Add the new value
        values.AddLast((runningTime, timestamp, value));
        
        // Remove old values outside the window
        RemoveOldValues(runningTime);
    }
    
    /// <summary>
    /// An entry exactly maxWindowSize old is kept; only strictly older ones are dropped.
    /// </summary>
    private void RemoveOldValues(TimeSpan currentTime)
    {
        // Remove values that are older than the maximum window size
        while (values.Count > 0 && currentTime - values.First!.Value.Item1 > maxWindowSize)
        {
            values.RemoveFirst();
        }
    }

    public List<(TimeSpan, DateTime, double)>? GetValuesInWindow(TimeSpan windowSize)
    {
        if (values.Count == 0)
        {
            return null;
        }
        
        var latestTime = values.Last!.Value.Item1;

        // Define the cutoff time for the desired window size
        var cutoffTime = latestTime - windowSize;

        // Filter values that fall within the requested window size
        var filtered = values.Where(v => v.Item1 >= cutoffTime).ToList();

        var oldestValue = values.First;

        if (oldestValue == null)
        {
            return null;
        }
        
        // Returns null unless the oldest stored sample lies at or before the cutoff. Samples at 0,
        // 5 and 10 s with a 10 s window give cutoff 0, so all three are returned. If the samples
        // start at 2 s, the history is too short and the result is null.
        return oldestValue.Value.Item1 > cutoffTime ? null : filtered;
    }

    public double? Average(TimeSpan windowSize)
    {
        var valuesInWindow = GetValuesInWindow(windowSize);
        return valuesInWindow?.Average(x => x.Item3);
    }

    public double? StandardDeviation(TimeSpan windowSize)
    {
        var valuesInWindow = GetValuesInWindow(windowSize);

        if (valuesInWindow == null)
        {
            return null;
        }
        var avg = valuesInWindow.Average(x => x.Item3);
        var sumOfSquares = valuesInWindow.Sum(x => Math.Pow(x.Item3 - avg, 2));
        // Population deviation, dividing by the count rather than count minus one: values 2 and 4
        // give mean 3, squares summing to 2, and sqrt(2/2) = 1.
        return Math.Sqrt(sumOfSquares / valuesInWindow.Count);
    }

    public double? Min(TimeSpan windowSize)
    {
        var valuesInWindow = GetValuesInWindow(windowSize);
        return valuesInWindow?.Min(x => x.Item3);
    }

    public double? Max(TimeSpan windowSize)
    {
        var valuesInWindow = GetValuesInWindow(windowSize);
        return valuesInWindow?.Max(x => x.Item3);
    }

    public double? Median(TimeSpan windowSize)
    {
        var sortedValues = GetValuesInWindow(windowSize)?.Select(x => x.Item3).OrderBy(x => x).ToList();
        if (sortedValues == null)
        {
            return null;
        }
        var count = sortedValues.Count;
        var middle = count / 2;
        // An even count averages the two middle values: [1,3,5,7] gives (3+5)/2 = 4. An odd count
        // takes the middle value: [1,3,5] gives 3.
        return count % 2 == 0 ? (sortedValues[middle - 1] + sortedValues[middle]) / 2 : sortedValues[middle];
    }
}
