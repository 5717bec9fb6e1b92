/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsAboutView : UserControl
{
    public SettingsAboutView()
    {
        // Builds the controls declared in the paired AXAML; without it the view renders empty.
        InitializeComponent();
    }
}
