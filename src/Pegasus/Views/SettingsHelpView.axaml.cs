using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views;

public partial class SettingsHelpView : UserControl
{
    /// <summary>
    /// Markup bindings expect a SettingsHelpViewModel DataContext.
    /// </summary>
    public SettingsHelpView()
    {
        // Builds the markup's controls; nothing exists before this.
        InitializeComponent();
    }
}
