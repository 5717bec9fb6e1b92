/*
 * Lists the announcement modes, from Disabled through the airline and custom options.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum AnnouncementMode
{
    Disabled,
    Airline,
    Custom,
    AirlineFirst,
    CustomFirst
}
