/*
 * Registers the embedded Figtree font collection with Avalonia's font manager while the
 * application builder is being configured.
 */
using Avalonia;
using Avalonia.Media;

namespace Seltera.Pegasus.Helpers;

public static class AppBuilderExtension
{
    public static AppBuilder WithFigtreeFont(this AppBuilder appBuilder)
    {
        return appBuilder.ConfigureFonts(fontManager =>
        {
            fontManager.AddFontCollection(new FigtreeFontCollection());
        });
    }
}
