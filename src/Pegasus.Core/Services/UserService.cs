/*
 * Keeps login credentials in the operating system's credential store and wraps the API client for
 * login, logout and loading the user. On Windows 5.1.2600 or later it uses Credential Manager
 * under the target "Pegasus"; on other systems it uses the KeySharp keyring, with separate "user"
 * and "password" entries. AutoLogin reads the stored pair and passes it to Login. GetUser loads
 * the user, then makes one extra request for each pilot to fill in alerts, ranks and statistics.
 */
using Meziantou.Framework.Win32;

using Microsoft.Extensions.Logging;

using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Services
{
    public class UserService(
        ILogger<UserService> logger,
        ISelteraApiV1Client selteraApiClient,

        IUserConverter userConverter,
        IAlertConverter alertConverter,
        IRankConverter rankConverter) : IUserService
    {
        private readonly ILogger logger = logger;
        private readonly ISelteraApiV1Client selteraApiClient = selteraApiClient;

        private readonly IUserConverter userConverter = userConverter;
        private readonly IAlertConverter alertConverter = alertConverter;
        private readonly IRankConverter rankConverter = rankConverter;

        #region Credentials

        /// <summary>
        /// Returns null when nothing is stored or either part is missing. On the keyring path, a
        /// missing entry is silently treated as absent, while other errors are logged.
        /// </summary>
        public (string email, string password)? GetCredentials()
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
            {
                var credential = CredentialManager.ReadCredential("Pegasus");
                if (credential != null && credential.UserName != null && credential.Password != null)
                {
                    return (credential.UserName, credential.Password);
                }
            }
            else
            {
                try
                {
                    var email = KeySharp.Keyring.GetPassword("selteRa", "Pegasus", "user");
                    var password = KeySharp.Keyring.GetPassword("selteRa", "Pegasus", "password");

                    if (email != null && password != null)
                    {
                        return (email, password);
                    }
                }
                catch (KeySharp.KeyringException exception) when (exception.Type == KeySharp.ErrorType.NotFound) { }
                catch (Exception exception)
                {
                    logger.LogError(exception, "Error loading credentials");
                }
            }

            return null;
        }

        /// <summary>
        /// On Windows the credential is written with LocalMachine persistence, and exceptions there
        /// are not caught. Keyring errors are only logged.
        /// </summary>
        public void StoreCredentials(string email, string password)
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
            {
                CredentialManager.WriteCredential("Pegasus", email, password, CredentialPersistence.LocalMachine);
                return;
            }

            try
            {
                KeySharp.Keyring.SetPassword("selteRa", "Pegasus", "user", email);
                KeySharp.Keyring.SetPassword("selteRa", "Pegasus", "password", password);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error storing credentials");
            }
        }

        public void ClearCredentials()
        {
            // On Windows the credential is read first, so deletion is only attempted when one
            // exists. On the keyring, an entry that is not found is ignored.
            if (OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600))
            {
                var credential = CredentialManager.ReadCredential("Pegasus");
                if (credential != null)
                {
                    CredentialManager.DeleteCredential("Pegasus");
                }
            }
            else
            {
                try
                {
                    KeySharp.Keyring.DeletePassword("selteRa", "Pegasus", "user");
                    KeySharp.Keyring.DeletePassword("selteRa", "Pegasus", "password");
                }
                catch (KeySharp.KeyringException exception) when (exception.Type == KeySharp.ErrorType.NotFound) { }
                catch (Exception exception)
                {
                    logger.LogError(exception, "Error clearing credentials");
                }
            }
        }

        #endregion

        /// <summary>
        /// Reflects the API client's state only, not whether credentials are stored.
        /// </summary>
        public bool IsLoggedIn => selteraApiClient.IsAuthenticated;

        /// <summary>
        /// API errors propagate to the caller. Only the server time from the response is used here,
        /// and only for logging.
        /// </summary>
        public async Task Login(string email, string password)
        {
            logger.LogDebug("Logging in user {User}", email);

            AuthRequestDto request = new()
            {
                Email = email,
                Password = password
            };

            AuthResponseDto? response = await selteraApiClient.Authenticate(request);

            logger.LogInformation("Server time {ServerTime}", response.ServerTime.ToString("O"));
        }

        /// <summary>
        /// Does nothing when no credentials are stored.
        /// </summary>
        public async Task AutoLogin()
        {
            logger.LogDebug("Trying to auto login");

            var credentials = GetCredentials();
            if (credentials != null)
            {
                logger.LogInformation("Auto login for {User}", credentials.Value.email);
                await Login(credentials.Value.email, credentials.Value.password);
            }
        }

        public void Logout()
        {
            selteraApiClient.ClearAuthentication();
        }

        /// <summary>
        /// Returns null without calling the API when not authenticated. Pilot requests are awaited
        /// one after another, so the cost grows with the number of pilots.
        /// </summary>
        public async Task<User?> GetUser()
        {
            logger.LogDebug("Get user information");

            if (!selteraApiClient.IsAuthenticated)
            {
                return null;
            }

            UserRequestDto request = new();
            UserResponseDto response = await selteraApiClient.User(request);

            var user = userConverter.ConvertUser(response.User);

            foreach (var pilot in user.Pilots)
            {
                PilotRequestDto pilotRequest = new() { AirlineId = pilot.Airline.Id };
                PilotResponseDto pilotResponse = await selteraApiClient.Pilot(pilotRequest);

                pilot.Alerts = pilotResponse.Alerts.Select(alertConverter.ConvertAlert).ToList();
                pilot.MemberSince = pilotResponse.MemberSince;
                pilot.Rank = rankConverter.ConvertRank(pilotResponse.Rank);
                // The honorary rank is left unchanged when the response has none.
                if (pilotResponse.HonoraryRank != null)
                {
                    pilot.HonoraryRank = rankConverter.ConvertRank(pilotResponse.HonoraryRank);
                }
                pilot.TotalPoints = pilotResponse.Stats.TotalPoints;
                pilot.PirepCount = pilotResponse.Stats.Pireps;
                // Built from hours, minutes and seconds, so 120 hours, 30 minutes and 0 seconds
                // becomes 5 days and 00:30:00.
                pilot.TotalTime = new TimeSpan(pilotResponse.Stats.TimeFlown.Hours, pilotResponse.Stats.TimeFlown.Minutes,
                    pilotResponse.Stats.TimeFlown.Seconds);
            }

            return user;
        }
    }
}
