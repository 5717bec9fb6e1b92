namespace Seltera.Pegasus.Services;

public partial class AddonInfoService
{
    /// <summary>
    /// Builds the add-on catalogue with the Add*Addon helpers. No catalogue data ships with the
    /// program, so it stays empty and flap names fall back to the aircraft type's defaults.
    /// </summary>
    private void Initialize()
    {
    }
}
