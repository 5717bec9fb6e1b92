/*
 * Presents one pilot's booking as a selectable list item: callsign, flight number, departure and
 * arrival codes and names, plus the airline logo. The logo is downloaded asynchronously from the
 * dark or light URL for the current theme. It is loaded again on every ThemeChanged event until
 * Detach unsubscribes. loadingTheme holds the most recently requested theme, so an older download
 * that finishes later cannot overwrite the newer logo.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class BookingSelectItemViewModel : ViewModelBase
{
    private readonly ILogger? logger;
    private readonly IThemeService themeService;
    /// <summary>
    /// Theme of the latest LoadImage call. It is compared after each await to drop results for a
    /// theme that has since been replaced.
    /// </summary>
    private Theme loadingTheme;
    
    public Pilot Pilot { get; }
    
    [ObservableProperty] private string callsign;
    [ObservableProperty] private string flightNumber;
    [ObservableProperty] private string aircraftType;
    [ObservableProperty] private string departureCode;
    [ObservableProperty] private string departureName;
    [ObservableProperty] private string arrivalCode;
    [ObservableProperty] private string arrivalName;
    [ObservableProperty] private Bitmap? image;
    
    public BookingSelectItemViewModel(Pilot pilot, IThemeService themeService, ILogger? logger)
    {
        this.logger = logger;
        this.themeService = themeService;
        Pilot = pilot;
        
        callsign = pilot.Booking.Callsign;
        flightNumber = pilot.Booking.FlightNumber;
        // Starts empty, and nothing here fills it from the booking.
        aircraftType = "";
        departureCode = pilot.Booking.Departure.Ident;
        departureName = pilot.Booking.Departure.Name;
        arrivalCode = pilot.Booking.Arrival.Ident;
        arrivalName = pilot.Booking.Arrival.Name;
        
        themeService.ThemeChanged += ThemeService_ThemeChanged;
        
        // Not awaited, so Image stays null until the first download completes.
        _ = LoadImage(themeService.GetTheme());
    }

    private void ThemeService_ThemeChanged(object? sender, ThemeEventArgs e)
    {
        // Each change starts a new load; only the load for the latest theme sets Image.
        _ = LoadImage(e.Theme);
    }

    /// <summary>Stops following theme changes once the item leaves the booking list.</summary>
    public void Detach() => themeService.ThemeChanged -= ThemeService_ThemeChanged;
    
    public async Task LoadImage(Theme theme)
    {
        // Set before the await, so a later call changes it first. Example: Dark is requested, then
        // Light before the dark logo arrives. loadingTheme is now Light, so the dark logo is
        // discarded.
        loadingTheme = theme;
        // Any theme other than Dark uses the light logo URL.
        if (theme == Theme.Dark)
        {
            var logo = await ImageHelper.LoadFromWeb(new Uri(Pilot.Airline.LogoUrlDark), logger);
            if (loadingTheme == theme) Image = logo;
        }
        else
        {
            var logo = await ImageHelper.LoadFromWeb(new Uri(Pilot.Airline.LogoUrlLight), logger);
            if (loadingTheme == theme) Image = logo;
        }
    }
}
