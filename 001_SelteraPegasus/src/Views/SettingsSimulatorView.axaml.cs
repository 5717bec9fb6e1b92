using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views;

public class SettingsSimulatorView : UserControl
{
    public SettingsSimulatorView() => InitializeComponent();

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control empty.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
