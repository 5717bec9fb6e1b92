/*
 * Declares the mapping from an API airline record to the app's airline model.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IAirlineConverter
{
    Airline ConvertAirline(AirlineDto airlineDto);
}
