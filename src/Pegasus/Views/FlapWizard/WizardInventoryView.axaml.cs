using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Seltera.Pegasus.Views.FlapWizard;

/// <summary>Visual half of the flap-wizard inventory step; all logic lives in the ViewModel.</summary>
public partial class WizardInventoryView : UserControl {
  public WizardInventoryView() {
    // Loads the paired .axaml markup; without this call the step renders empty.
    InitializeComponent();
  }
}
