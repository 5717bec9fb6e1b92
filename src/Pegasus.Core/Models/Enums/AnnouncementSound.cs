/*
 * Names the announcement sounds, one for each stage from boarding to unloading.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum AnnouncementSound
{
    Boarding,
    Pushback,
    Taxi,
    Climb,
    Cruise,
    Descent,
    Approach,
    Landing,
    Unloading
}
