/*
 * Holds an announcement mode together with the display name and description shown for it.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.ViewModels;

public class AnnouncementModeViewModel
{
    public required string Name { get; set; }
    public required string Description { get; set; }
    public required AnnouncementMode Mode { get; set; }
}
