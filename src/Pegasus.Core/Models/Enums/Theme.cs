/*
 * Lists the two themes, light and dark, stored through the settings service.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum Theme
{
    Light,
    Dark
}
