/*
 * Declares how a finished pilot report becomes the API request sent for it.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IPilotReportConverter
{
    PilotReportRequestDto ConvertPilotReportRequest(PilotReport pilotReport);
}
