/*
 * Backs a crash report form that collects a name, email and message for an existing Sentry event.
 * SendReport sends them as user feedback linked to that event by parsing EventId into a SentryId,
 * then closes the main window. Cancel closes the window without sending anything. Either close
 * happens only under a classic desktop lifetime that has a main window.
 */
using CommunityToolkit.Mvvm.Input;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using Sentry;

namespace Seltera.Pegasus.ViewModels;

public partial class CrashReportWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string eventId;
    
    [ObservableProperty]
    private string name;
    
    [ObservableProperty]
    private string email;
    
    [ObservableProperty]
    private string message;
    
    public CrashReportWindowViewModel()
    {
        // All text fields start as empty strings, so bindings never see null.
        this.eventId = "";
        this.name = "";
        this.email = "";
        this.message = "";
    }
    
    public CrashReportWindowViewModel(string eventId)
    {
        this.eventId = eventId;
        this.name = "";
        this.email = "";
        this.message = "";
    }
    
    [RelayCommand]
    public void Cancel()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow?.Close();
        }
    }
    
    [RelayCommand]
    public void SendReport()
    {
        SentrySdk.CaptureFeedback(
            new SentryFeedback(this.Message, this.Email, this.Name, null, null, SentryId.Parse(this.EventId))
        );
        
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow?.Close();
        }
    }
}
