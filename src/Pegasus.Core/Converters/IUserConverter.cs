/*
 * Declares the mapping from an API user record to the user model.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IUserConverter
{
    User ConvertUser(UserDto userDto);
}
