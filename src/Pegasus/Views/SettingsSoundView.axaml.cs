/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views;

public partial class SettingsSoundView : UserControl
{
    public SettingsSoundView()
    {
        // Must run first so that controls declared in the markup exist.
        InitializeComponent();
    }
}
