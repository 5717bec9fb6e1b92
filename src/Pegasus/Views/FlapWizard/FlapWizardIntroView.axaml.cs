using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace Seltera.Pegasus.Views.FlapWizard;

public class FlapWizardIntroView : UserControl
{
    public FlapWizardIntroView() {
        this.InitializeComponent();
    }
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true) {
        if (loadXaml) {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
