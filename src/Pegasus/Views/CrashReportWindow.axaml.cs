using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Seltera.Pegasus.Views;

/// <summary>
/// A window containing debugging information to help the developer
/// debug a crash with information in the event of an error with the application.
/// </summary>
public partial class CrashReportWindow : Window
{
    /// <summary>
    /// Constructs the crash info window. 
    /// </summary>
    public CrashReportWindow()
    {
        // Loads the AXAML layout; its bindings expect a CrashReportWindowViewModel DataContext, never
        // set here.
        InitializeComponent();
    }
}
