/*
 * Avalonia user control whose content is built by InitializeComponent in its constructor.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views.FlapWizard;

public partial class WizardSpoilersView : UserControl
{
    public WizardSpoilersView()
    {
        // Must run first, before any named child control is accessed.
        InitializeComponent();
    }
}
