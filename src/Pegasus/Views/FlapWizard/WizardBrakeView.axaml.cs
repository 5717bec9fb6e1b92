/*
 * Avalonia user control whose layout comes from its paired markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views.FlapWizard;

public partial class WizardBrakeView : UserControl
{
    public WizardBrakeView()
    {
        // Builds the markup's controls; they exist only after this call.
        InitializeComponent();
    }
}
