/*
 * Stores, reads and clears login credentials, logs in with explicit or automatic credentials, logs
 * out and fetches the current user, which may be null.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IUserService
{
    (string email, string password)? GetCredentials();
    void StoreCredentials(string email, string password);
    void ClearCredentials();
    bool IsLoggedIn { get; }

    Task Login(string email, string password);
    Task AutoLogin();
    void Logout();
    Task<User?> GetUser();
}
