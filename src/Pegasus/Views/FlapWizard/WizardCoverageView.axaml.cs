/*
 * Avalonia user control whose layout comes entirely from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views.FlapWizard;

public partial class WizardCoverageView : UserControl
{
    public WizardCoverageView()
    {
        // Loads the XAML; named child controls exist only after this.
        InitializeComponent();
    }
}
