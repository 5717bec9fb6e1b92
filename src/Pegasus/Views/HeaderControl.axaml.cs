/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class HeaderControl : UserControl
{
    public HeaderControl()
    {
        // Builds the control tree from markup; child controls exist only afterwards.
        InitializeComponent();
    }
}
