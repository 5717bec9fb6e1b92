using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltera.Pegasus.ViewModels;

public partial class FlightEventItemViewModel : ViewModelBase
{
    [ObservableProperty] private string time;

    [ObservableProperty] private string flightTime;

    [ObservableProperty] private string text;

    /// <summary>
    /// Create a new instance of <see cref="FlightEventItemViewModel"/>
    /// </summary>
    /// <param name="time">ACARS Time</param>
    /// <param name="flightTime">Flight Time</param>
    /// <param name="text">Event Text</param>
    public FlightEventItemViewModel(string time, string flightTime, string text)
    {
        // The three strings are displayed exactly as passed in, with no formatting or parsing
        // applied here.
        Time = time;
        FlightTime = flightTime;
        Text = text;
    }
}
