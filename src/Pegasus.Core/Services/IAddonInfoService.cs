/*
 * Provides the list of add-ons and looks up the name of a flaps position for an add-on. The
 * position may be null, and so may the result.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IAddonInfoService
{
    List<Addon> GetAddons();

    string? GetFlapsName(int? flapsPosition, Addon addon);
}
