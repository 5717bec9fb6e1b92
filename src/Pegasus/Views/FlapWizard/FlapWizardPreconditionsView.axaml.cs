/*
 * Avalonia user control that only loads its markup layout.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views.FlapWizard;

public partial class FlapWizardPreconditionsView : UserControl
{
    public FlapWizardPreconditionsView()
    {
        // Builds the child controls declared in the paired AXAML markup.
        InitializeComponent();
    }
}
