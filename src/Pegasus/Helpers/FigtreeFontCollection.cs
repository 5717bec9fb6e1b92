/*
 * Exposes the fonts embedded under the Pegasus assets folder as a collection addressed by the
 * "fonts:Figtree" key.
 */
using System;
using Avalonia.Media.Fonts;

namespace Seltera.Pegasus.Helpers;

public sealed class FigtreeFontCollection : EmbeddedFontCollection
{
    public FigtreeFontCollection() : base(new Uri("fonts:Figtree"),
        new Uri("avares://Pegasus/Assets/Fonts"))
    {
    }
}
