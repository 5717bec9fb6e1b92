/*
 * Declares how a pilot model is built from an API airline record.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IPilotConverter
{
    Pilot ConvertPilot(AirlineDto airlineDto);
}
