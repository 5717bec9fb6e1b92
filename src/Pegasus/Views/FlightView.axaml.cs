/*
 * Avalonia user control; constructing it only loads its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views
{
    public partial class FlightView : UserControl
    {
        public FlightView()
        {
            // Child controls declared in the markup exist only after this runs.
            this.InitializeComponent();
        }
    }
}
