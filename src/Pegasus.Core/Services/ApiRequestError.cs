/*
 * Classifies why an API request failed, from connection problems and timeouts to credential,
 * version, token and booking rejections, with Unknown as the default value zero.
 */
namespace Seltera.Pegasus.Services;

public enum ApiRequestError
{
    Unknown,
    ConnectionError,
    Timeout,
    ServerError,
    NotAuthorized,
    InvalidCredentials,
    UnverifiedUser,
    NoAccounts,
    OutdatedVersion,
    InvalidApplication,
    InvalidToken,
    InvalidBooking,
    BookingAlreadyHasPirep
}
