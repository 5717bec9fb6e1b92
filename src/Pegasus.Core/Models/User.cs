namespace Seltera.Pegasus.Models;

/// <summary>
/// The signed-in user with one pilot per airline that has a booking.
/// </summary>
public class User
{
    public required string Email { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required List<Pilot> Pilots { get; set; }
}
