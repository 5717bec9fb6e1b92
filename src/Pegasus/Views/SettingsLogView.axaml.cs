/*
 * Avalonia user control whose constructor only loads the layout defined in its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Seltera.Pegasus.Views
{
    public partial class SettingsLogView : UserControl
    {
        public SettingsLogView()
        {
            InitializeComponent();
        }
    }
}
