/*
 * Code-behind that only loads this control's XAML through InitializeComponent.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class BookingSelectView : UserControl
{
    public BookingSelectView()
    {
        InitializeComponent();
    }
}
