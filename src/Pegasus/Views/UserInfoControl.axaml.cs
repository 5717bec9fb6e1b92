/*
 * Avalonia code-behind whose constructor only builds the control from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Seltera.Pegasus.Views;

public partial class UserInfoControl : UserControl
{
	public UserInfoControl()
	{
		InitializeComponent();
	}
}
