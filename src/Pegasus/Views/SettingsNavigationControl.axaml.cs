using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace Seltera.Pegasus.Views;


public partial class SettingsNavigationControl : UserControl
{
    /// <summary>
    /// Expects a SettingsNavigationViewModel DataContext; the XAML bindings are compiled against that type.
    /// </summary>
    public SettingsNavigationControl()
    {
        InitializeComponent();
    }
}
