/*
 * Connects to and disconnects from Discord, reporting success as a bool, and sets or clears the
 * presence text.
 */
namespace Seltera.Pegasus.Services;

public interface IDiscordService
{
    bool Connect();
    void Disconnect();
    void SetPresence(string details, string state);
    void ClearPresence();
}
