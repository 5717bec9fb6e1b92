/*
 * Carries an optional ApiRequestError alongside the message and inner exception, so callers can
 * inspect what the API reported when a request fails.
 */
namespace Seltera.Pegasus.Services;

/// <summary>
/// Exception thrown by SelteraApiV1Client when API communication fails
/// </summary>
public class ApiException : Exception
{
    /// <summary>
    /// Stays null when the parameterless constructor is used or when null is passed in.
    /// </summary>
    public ApiRequestError? RequestError { get; set; }

    public ApiException()
    {
    }

    public ApiException(string message, ApiRequestError? requestError) : base(message)
    {
        RequestError = requestError;
    }

    public ApiException(string message, ApiRequestError? requestError, Exception innerException) : base(message, innerException)
    {
        RequestError = requestError;
    }
}
