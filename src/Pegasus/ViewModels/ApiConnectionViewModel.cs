/*
 * Exposes a two-line status text, an icon glyph and a color for the API connection indicator,
 * starting in the not-connected state. The service-backed constructor subscribes to
 * ApiConnectionChanged. Each event maps the status to one of four Show methods, which set all four
 * properties through their generated notifying setters.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class ApiConnectionViewModel : ViewModelBase
{
    private readonly ILogger? logger;

    [ObservableProperty] private string statusLine1;
    [ObservableProperty] private string statusLine2;
    [ObservableProperty] private string statusIcon;
    [ObservableProperty] private IBrush statusColor;

    /// <summary>
    /// Glyph code points used as the StatusIcon text, one for each status.
    /// </summary>
    private const string ErrorIcon = "\ue491";
    private const string NoConnectionIcon = "\ue137";
    private const string UploadIcon = "\uf0ee";
    private const string ConnectedIcon = "\ue35c";
    
    // necessary for the designer
    public ApiConnectionViewModel()
    {
        // This instance has no logger or service and never subscribes, so it always keeps the
        // not-connected display.
        logger = null;
        statusLine1 = "No Server";
        statusLine2 = "Connection";
        statusIcon = NoConnectionIcon;
        statusColor = Brushes.Red;
    }
    
    public ApiConnectionViewModel(ILogger<ApiConnectionViewModel> logger, IApplicationService applicationService)
    {
        this.logger = logger;
        applicationService.ApiConnectionChanged += ApplicationService_ApiConnectionChanged;

        // These are the same values ShowNotConnected sets. They are written to the fields so that
        // construction raises no change notifications.
        statusLine1 = "No Server";
        statusLine2 = "Connection";
        statusIcon = NoConnectionIcon;
        statusColor = Brushes.Red;
    }

    private void ApplicationService_ApiConnectionChanged(object? sender, ApiConnectionEventArgs e)
    {
        // A status value without a case here leaves the current display unchanged.
        switch (e.Status)
        {
            case ApiConnectionStatus.NotConnected:
                ShowNotConnected();
                break;
            case ApiConnectionStatus.Connected:
                ShowConnected();
                break;
            case ApiConnectionStatus.Upload:
                ShowUpload();
                break;
            case ApiConnectionStatus.Error:
                ShowError();
                break;
        }
    }

    private void ShowError()
    {
        StatusLine1 = "Server Connection";
        StatusLine2 = "Error";
        StatusIcon = ErrorIcon;
        // Error and not-connected both show red. Connected and upload show green.
        StatusColor = Brushes.Red;
    }

    private void ShowNotConnected()
    {
        StatusLine1 = "No Server";
        StatusLine2 = "Connection";
        StatusIcon = NoConnectionIcon;
        StatusColor = Brushes.Red;
    }
    private void ShowConnected()
    {
        StatusLine1 = "Connected to";
        StatusLine2 = "selteRa Server";
        StatusIcon = ConnectedIcon;
        StatusColor = Brushes.Green;
    }
    private void ShowUpload()
    {
        StatusLine1 = "Sending Position";
        StatusLine2 = "Reports";
        StatusIcon = UploadIcon;
        StatusColor = Brushes.Green;
    }
}
