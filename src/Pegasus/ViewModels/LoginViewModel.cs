/*
 * Backs the login form. The fields and IsLoading decide when Login may run, and Login passes the
 * credentials to the application service. On success it stores the credentials and opens the
 * booking selection; an API error shows a warning and leaves the form as it was. LoadCredentials
 * refills the form from the user service.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class LoginViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly IApplicationService applicationService;
    private readonly IUserService userService;
    private readonly INavigationService navigationService;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string email = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string password = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private bool isLoading;

    public LoginViewModel()
    {
        // The services stay null, so Login would throw on this instance.
        logger = null!;
        applicationService = null!;
        userService = null!;
        navigationService = null!;
    }

    public LoginViewModel(ILogger<LoginViewModel> logger, IApplicationService applicationService, IUserService userService, INavigationService navigationService)
    {
        this.logger = logger;
        this.applicationService = applicationService;
        this.userService = userService;
        this.navigationService = navigationService;
    }

    /// <summary>
    /// Fills the form with the stored credentials, or empties it when none are stored.
    /// </summary>
    public void LoadCredentials()
    {
        var credentials = userService.GetCredentials();
        // Null credentials give empty fields, which keep Login disabled.
        Email = credentials?.email ?? "";
        Password = credentials?.password ?? "";
    }

    public bool CanLogin()
    {
        // Email must hold a non-space character, while the password only has to be non-empty, so a
        // password of spaces alone counts.
        return !IsLoading && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrEmpty(Password);
    }

    /// <summary>
    /// Credentials are stored only after a successful login, which then auto-selects a lone booking.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task Login()
    {
        // This disables the command through CanLogin, so a second click cannot start another login
        // while this one waits.
        IsLoading = true;

        try
        {
            await applicationService.Login(Email, Password);
        }
        catch (ApiException e)
        {
            logger.LogWarning(e, "Login failed");

            // Reset before the message box is awaited, so the button is enabled again once the
            // warning is shown.
            IsLoading = false;
            await MessageBoxHelper.ShowWarningBox("Login failed", e.RequestError == ApiRequestError.InvalidCredentials
                ? "The email or password is wrong."
                : $"Login failed ({e.RequestError}). Please try again.");
            return;
        }

        IsLoading = false;
        userService.StoreCredentials(Email, Password);
        // Passing true lets the selection open the only booking directly.
        await navigationService.OpenBookingSelection(true);
    }
}
