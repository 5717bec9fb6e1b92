/*
 * Avalonia user control whose constructor only loads its markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views
{
	public partial class FlightBookingView : UserControl
	{
		public FlightBookingView()
		{
			// Builds the control tree from the paired markup.
			InitializeComponent();
		}
	}
}
