/*
 * Builds a user model from an API user record, copying the email and name. Only airline entries
 * that carry a booking are converted to pilots, and entries without a booking are dropped.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class UserConverter(IPilotConverter pilotConverter) : IUserConverter
{
    public User ConvertUser(UserDto userDto)
    {
        return new User
        {
            Email = userDto.Email,
            FirstName = userDto.FirstName,
            LastName = userDto.LastName,
            Pilots = userDto.Airlines.Where(a => a.Booking != null).Select(pilotConverter.ConvertPilot).ToList()
        };
    }
}
