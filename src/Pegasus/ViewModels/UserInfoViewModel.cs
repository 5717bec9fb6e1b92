using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class UserInfoViewModel : ViewModelBase
{
    private const string UserIcon = "\uf007";

    private readonly ILogger? logger;
    private readonly IApplicationService applicationService;

    [ObservableProperty] private IBrush iconColor = Brushes.Red;
    [ObservableProperty] private string icon = UserIcon;
    /// <summary>
    /// The two-line and the one-line texts overlap in the view, so one of them is always empty.
    /// </summary>
    [ObservableProperty] private string primaryText = "";
    [ObservableProperty] private string secondaryText = "";
    [ObservableProperty] private string singleLineText = "Not logged in";

    // necessary for the designer
    public UserInfoViewModel()
    {
        applicationService = null!;
    }

    public UserInfoViewModel(ILogger<UserInfoViewModel> logger, IApplicationService applicationService)
    {
        this.logger = logger;
        this.applicationService = applicationService;
        applicationService.UserChanged += (_, _) => Show();
        applicationService.PilotChanged += (_, _) => Show();
    }

    /// <summary>
    /// Shows the user's name and the selected pilot's airline, or "Not logged in" without a user.
    /// </summary>
    private void Show()
    {
        var user = applicationService.SignedInUser;
        IconColor = user == null ? Brushes.Red : Brushes.Green;
        SingleLineText = user == null ? "Not logged in" : "";
        PrimaryText = user == null ? "" : user.FirstName + " " + user.LastName;
        SecondaryText = user == null ? "" : applicationService.Pilot?.Airline.Name ?? user.Email;
    }
}
