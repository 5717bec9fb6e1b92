/*
 * Code-behind for an Avalonia user control; construction only loads the content declared in its
 * markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class SimConnectionControl : UserControl
{
    public SimConnectionControl()
    {
        InitializeComponent();
    }
}
