/*
 * Code-behind for an Avalonia user control whose constructor loads its AXAML layout.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsXPlanePluginView : UserControl
{
    public SettingsXPlanePluginView()
    {
        InitializeComponent();
    }
}
