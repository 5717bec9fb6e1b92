/*
 * Lists the current user's pilots as selectable booking items and opens the flight pilot view for
 * the chosen one. Refresh clears the list and asks the application service to reload the user, but
 * it never fills the list itself. The list is refilled only by ShowBookings, which runs when the
 * service raises UserChanged. LoadBookings reloads without auto-selection, while the generated
 * RefreshCommand opens the booking directly when exactly one remains.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;
using Microsoft.Extensions.Logging;

namespace Seltera.Pegasus.ViewModels;

public partial class BookingSelectViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly IApplicationService applicationService;
    private readonly INavigationService navigationService;
    private readonly IThemeService themeService;

    [ObservableProperty]
    private ObservableCollection<BookingSelectItemViewModel> bookingList;

    [ObservableProperty]
    private bool hasNoBookings;

    [ObservableProperty]
    private bool isLoading;

    /// <summary>
    /// Services are left null, so this instance has only the empty list set up.
    /// </summary>
    public BookingSelectViewModel()
    {
        this.logger = null!;
        this.applicationService = null!;
        this.navigationService = null!;
        this.themeService = null!;

        this.bookingList = new ObservableCollection<BookingSelectItemViewModel>();
    }

    public BookingSelectViewModel(ILogger<BookingSelectViewModel> logger, IApplicationService applicationService, INavigationService navigationService, IThemeService themeService)
    {
        this.logger = logger;
        this.applicationService = applicationService;
        this.navigationService = navigationService;
        this.themeService = themeService;
        
        this.bookingList = new ObservableCollection<BookingSelectItemViewModel>();
        
        // This subscription is the only path that adds items to BookingList.
        applicationService.UserChanged += ApplicationService_UserChanged;
    }

    public void SelectBooking(BookingSelectItemViewModel bookingSelectItemViewModel)
    {
        navigationService.OpenFlightPilot();
        applicationService.SelectPilot(bookingSelectItemViewModel.Pilot);
    }
    
    public async Task LoadBookings()
    {
        await Refresh(false);
    }
    
    private void ShowBookings(List<Pilot> pilots)
    {
        HasNoBookings = false;
        
        // Old items are detached before the collection drops them, here and in Refresh.
        foreach (var item in BookingList) item.Detach();
        BookingList.Clear();
        
        foreach (var pilot in pilots)
        {
            BookingList.Add(new BookingSelectItemViewModel(pilot, themeService, logger));
        }
        
        // The flag is reset to false at the start and recomputed after the rebuild, so a user with
        // zero pilots ends with it true.
        HasNoBookings = BookingList.Count == 0;
    }
    
    private void ApplicationService_UserChanged(object? sender, UserEventArgs e)
    {
        // A null user leaves the list unchanged, which means empty once Refresh has cleared it.
        if (e.User == null)
        {
            return;
        }
        ShowBookings(e.User.Pilots);
    }

    [RelayCommand]
    private async Task Refresh()
    {
        await Refresh(true);
    }
    
    private async Task Refresh(bool autoSelect)
    {
        IsLoading = true;
        HasNoBookings = false;
        foreach (var item in BookingList) item.Detach();
        BookingList.Clear();
        
        try
        {
            await applicationService.RefreshUser();
        }
        catch(ApiException e)
        {
            logger.LogError(e, "Error loading bookings");
            
            // The loading flag is reset before the warning dialog is awaited. The auto-select step
            // is skipped on this failure.
            IsLoading = false;
            await MessageBoxHelper.ShowWarningBox("Error loading bookings", "Error while loading the bookings. Please try again.");
            return;
        }
        
        IsLoading = false;
        
        // Count reflects whatever the UserChanged handler added while RefreshUser ran. For
        // example, one pilot opens that booking at once, while zero or two pilots leave the list
        // for the user.
        if (autoSelect && BookingList.Count == 1)
        {
            SelectBooking(BookingList[0]);
        }
    }
}
