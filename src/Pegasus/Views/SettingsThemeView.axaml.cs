/*
 * Code-behind for an Avalonia user control, whose constructor loads the control's content from its
 * paired markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsThemeView : UserControl
{
    public SettingsThemeView()
    {
        InitializeComponent();
    }
}
