using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views.FlapWizard;

/// <summary>
/// The wizard's quick-pass step: ON/OFF switches captured in two readings.
/// </summary>
public class WizardQuickPassView : UserControl
{
    /// <summary>
    /// Layout and bindings live in the XAML; the view model supplies switches, capture commands and
    /// mode.
    /// </summary>
    public WizardQuickPassView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips XAML loading, so the control can be built without its markup.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
