/*
 * Code-behind for an Avalonia user control whose constructor loads its paired XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views.FlapWizard;

public class WizardPitotView : UserControl
{
    public WizardPitotView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips the XAML load, leaving the control without markup-defined content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
