/*
 * Turns an Alert into bindable display state: its title, the sanitized message wrapped in a div,
 * text and background brushes chosen by alert type, and a CSS style sheet whose text color matches
 * the text brush. The constructor fills these from the current theme. Each ThemeChanged event
 * recomputes the brushes and the style sheet through the generated properties, so bound views
 * refresh.
 */
using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class AlertViewModel : ViewModelBase
{
    /// <summary>
    /// Kept so that theme changes can look up colors again from its Type.
    /// </summary>
    private readonly Alert alert;

    /// <summary>
    /// The toolkit generates public notifying properties from these fields. The constructor writes
    /// the fields directly, so it raises no change notifications.
    /// </summary>
    [ObservableProperty] private string title;
    [ObservableProperty] private string htmlText;
    [ObservableProperty] private string styleSheet;
    [ObservableProperty] private IBrush textColor;
    [ObservableProperty] private IBrush backgroundColor;

    public AlertViewModel(Alert alert, IHtmlService htmlService, IThemeService themeService)
    {
        this.alert = alert;
        themeService.ThemeChanged += ThemeService_ThemeChanged;
        
        title = alert.Title;
        
        var (textColor, backgroundColor) = GetBrushes(themeService.GetTheme(), alert.Type);

        this.textColor = textColor;
        this.backgroundColor = backgroundColor;
        styleSheet = GetStyleSheet((ISolidColorBrush)textColor);
        // The message goes through the HTML service's Sanitize before it is wrapped in one div.
        // The title is used as given.
        htmlText = $"<div>{htmlService.Sanitize(alert.Message)}</div>";
    }

    private void ThemeService_ThemeChanged(object? sender, ThemeEventArgs e)
    {
        var (textColor, backgroundColor) = GetBrushes(e.Theme, alert.Type);

        TextColor = textColor;
        BackgroundColor = backgroundColor;
        // The style sheet is rebuilt from the new text brush so that the CSS color stays in step
        // with TextColor.
        StyleSheet = GetStyleSheet((ISolidColorBrush)textColor);
    }

    private static string GetStyleSheet(ISolidColorBrush brush)
    {
        var color = brush.Color;
        // Example: the success text color 46,155,101 gives "color: #2e9b65". The x2 format pads
        // each channel to two lowercase hex digits, and alpha is left out. Doubled braces produce
        // literal CSS braces.
        return $"* {{ font-family: monospace; font-size: 13px; color: #{color.R:x2}{color.G:x2}{color.B:x2}; }}";
    }

    private static (IBrush TextColor, IBrush BackgroundColor) GetBrushes(Theme theme, string type)
    {
        IBrush textColor;
        IBrush backgroundColor;
        
        // Matching is exact and case-sensitive. Any other type, null included, falls to the
        // default gray text on white.
        switch (type)
        {
            case "success":
                textColor = new SolidColorBrush(Color.FromRgb(46, 155, 101));
                backgroundColor = new SolidColorBrush(Color.FromRgb(222, 233, 232));
                break;
            case "danger":
                textColor = Brushes.Black;
                backgroundColor = new SolidColorBrush(Color.FromRgb(241, 87, 118));
                break;
            case "warning":
                textColor = Brushes.Black;
                backgroundColor = new SolidColorBrush(Color.FromRgb(255, 195, 90));
                break;
            case "info":
                textColor = Brushes.White;
                backgroundColor = new SolidColorBrush(Color.FromRgb(22, 167, 233));
                break;
            case "secondary":
                textColor = new SolidColorBrush(Color.FromRgb(108, 117, 125));
                backgroundColor = new SolidColorBrush(Color.FromRgb(229, 231, 235));
                break;
            default:
                textColor = new SolidColorBrush(Color.FromRgb(75, 85, 99));
                backgroundColor = Brushes.White;
                break;
        }

        return (textColor, backgroundColor);
    }
}
