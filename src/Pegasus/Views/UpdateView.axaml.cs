/*
 * Avalonia code-behind whose constructor only builds the control from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Velopack;

namespace Seltera.Pegasus.Views;

public partial class UpdateView : UserControl
{
    public UpdateView()
    {
        InitializeComponent();
    }
}
