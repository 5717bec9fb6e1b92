using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class BetaHomeView : UserControl
{
    public BetaHomeView()
    {
        // Loads the markup only; the parent must set DataContext to a BetaHomeViewModel.
        InitializeComponent();
    }
}
