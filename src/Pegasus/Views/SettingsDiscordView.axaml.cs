/*
 * Code-behind that just calls InitializeComponent to load its XAML.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SettingsDiscordView : UserControl
{
    public SettingsDiscordView()
    {
        InitializeComponent();
    }
}
