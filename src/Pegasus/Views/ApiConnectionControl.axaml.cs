/*
 * Avalonia user control whose content is defined in paired XAML markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class ApiConnectionControl : UserControl
{
    /// <summary>
    /// Builds the control's visual tree from its XAML when constructed.
    /// </summary>
    public ApiConnectionControl() => InitializeComponent();
}
