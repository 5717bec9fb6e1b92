/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views;

public partial class FlightPirepView : UserControl
{
    public FlightPirepView()
    {
        // Must run before any named child control is used.
        InitializeComponent();
    }
}
