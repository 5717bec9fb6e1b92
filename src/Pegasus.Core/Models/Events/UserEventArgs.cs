/*
 * Event data carrying one User instance, fixed at construction.
 */
namespace Seltera.Pegasus.Models.Events;

public class UserEventArgs(User user) : EventArgs
{
    public User User { get; } = user;
}
