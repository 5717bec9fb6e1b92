/*
 * Code-behind for a user control that, once its HTML panel initializes, registers an application
 * font resource with the panel's renderer and maps the generic monospace family onto it.
 */
using Avalonia.Controls;
using TheArtOfDev.HtmlRenderer.Avalonia;

namespace Seltera.Pegasus.Views;

#pragma warning disable AVLN3001
public partial class FlightPilotView : UserControl
{
    public FlightPilotView()
    {
        InitializeComponent();
    }

    private void HtmlPanel_Initialized(object? sender, System.EventArgs e)
    {
        var htmlPanel = sender as HtmlPanel;
        // Nothing is registered when no application is running, the sender isn't an HtmlPanel, or
        // the resource is absent for the current theme variant.
        if (Avalonia.Application.Current is { } app && htmlPanel != null && app.TryGetResource("FigtreeFont", app.ActualThemeVariant, out var resource) && resource != null)
        {
            htmlPanel.Container.AddFontFamily((Avalonia.Media.FontFamily)resource);
            // HTML text asking for monospace is then drawn with Figtree.
            htmlPanel.Container.AddFontFamilyMapping("monospace", "Figtree");
        }
    }
}
