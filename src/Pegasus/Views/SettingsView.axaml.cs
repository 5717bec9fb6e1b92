/*
 * Code-behind for an Avalonia user control, whose constructor builds its visual tree from the
 * paired markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
