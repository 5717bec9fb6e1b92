using Avalonia.Controls;
namespace Seltera.Pegasus.Views;
public partial class SettingsSimulatorView : UserControl
{
    public SettingsSimulatorView() => InitializeComponent();
}
