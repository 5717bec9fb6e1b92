/*
 * Code-behind whose constructor only loads the control's XAML layout.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsChangelogView : UserControl
{
    public SettingsChangelogView()
    {
        InitializeComponent();
    }
}
