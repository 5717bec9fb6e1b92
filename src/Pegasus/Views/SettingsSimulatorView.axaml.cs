/*
 * Avalonia user control whose constructor loads its layout from XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views;

public partial class SettingsSimulatorView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the child controls from the paired XAML file.
    /// </summary>
    public SettingsSimulatorView() => InitializeComponent();
}
