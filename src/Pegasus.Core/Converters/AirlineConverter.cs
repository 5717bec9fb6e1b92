/*
 * Copies an API airline record into the Airline model field by field: id, name, prefix and the
 * light and dark logo URLs, all unchanged.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class AirlineConverter : IAirlineConverter
{
    public Airline ConvertAirline(AirlineDto airlineDto)
    {
        return new Airline
        {
            Id = airlineDto.Id,
            Name = airlineDto.Name,
            Prefix = airlineDto.Prefix,
            LogoUrlLight = airlineDto.LogoUrlLight,
            LogoUrlDark = airlineDto.LogoUrlDark
        };
    }
}
