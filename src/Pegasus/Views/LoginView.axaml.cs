/*
 * Code-behind that only builds the login control from its XAML markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
