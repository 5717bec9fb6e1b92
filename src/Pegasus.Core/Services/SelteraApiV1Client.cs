/*
 * Client for version 1 of the API. Each public call posts one request DTO as JSON to its own path,
 * and the private Post turns the answer into the typed response. Authenticate stores the returned
 * key in shared client state, and Post then writes it into each later request derived from
 * RequestWithApiKeyDto, so authentication has to come first. ClearAuthentication drops the key
 * again. An empty success body yields null instead of an exception.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Posts each request as JSON to ApiUrl + path. The application key goes into every request and
/// the api_key from Authenticate into every request that carries one. Every failure is thrown as
/// ApiException.
/// </summary>
public class SelteraApiV1Client(ILogger<SelteraApiV1Client> logger, ISettingsService settingsService) : ISelteraApiV1Client
{
    /// <summary>
    /// Paths are appended to ApiUrl by plain string concatenation, so ApiUrl must already end with
    /// its separator.
    /// </summary>
    private const string AuthPath = "auth";
    private const string UserPath = "user";
    private const string PilotPath = "pilot";
    private const string BookingPath = "booking";
    private const string LocationPath = "location";
    private const string PositionReportPath = "position-report";
    private const string PilotReportPath = "pirep";

    /// <summary>
    /// Applies to each request; when it expires HttpClient throws TaskCanceledException, which Post
    /// maps to ApiRequestError.Timeout.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// One HttpClient is shared by every call for the lifetime of this client.
    /// </summary>
    private readonly HttpClient httpClient = new() { Timeout = RequestTimeout };

    /// <summary>
    /// Null until Authenticate gets an answer; IsAuthenticated reads it.
    /// </summary>
    private string? apiKey;

    public bool IsAuthenticated => apiKey != null;

    public void ClearAuthentication() => apiKey = null;

    public async Task<AuthResponseDto?> Authenticate(AuthRequestDto authRequestDto)
    {
        var response = await Post<AuthResponseDto>(AuthPath, authRequestDto);
        // An empty answer body gives null and so clears the key. A thrown ApiException skips this
        // line and leaves the old key in place.
        apiKey = response?.ApiKey;
        return response;
    }

    public Task<UserResponseDto?> User(UserRequestDto userRequestDto) => Post<UserResponseDto>(UserPath, userRequestDto);
    public Task<PilotResponseDto?> Pilot(PilotRequestDto pilotRequestDto) => Post<PilotResponseDto>(PilotPath, pilotRequestDto);
    public Task<BookingResponseDto?> Booking(BookingRequestDto bookingRequestDto) => Post<BookingResponseDto>(BookingPath, bookingRequestDto);
    public Task<LocationResponseDto?> Location(LocationRequestDto locationRequestDto) => Post<LocationResponseDto>(LocationPath, locationRequestDto);
    public Task<PositionReportResponseDto?> PositionReport(PositionReportRequestDto positionReportRequestDto) => Post<PositionReportResponseDto>(PositionReportPath, positionReportRequestDto);
    public Task<PilotReportResponseDto?> PilotReport(PilotReportRequestDto pilotReportRequestDto) => Post<PilotReportResponseDto>(PilotReportPath, pilotReportRequestDto);

    private async Task<T?> Post<T>(string path, RequestDto request) where T : ResponseDto
    {
        // Writes into the caller's DTO before it is serialized.
        request.ApplicationKey = settingsService.ApplicationKey;
        if (request is RequestWithApiKeyDto requestWithApiKey)
        {
            // Null when not authenticated, and then sent as a null api_key.
            requestWithApiKey.ApiKey = apiKey;
        }

        logger.LogDebug("API request {Path}", path);
        HttpResponseMessage response;
        string body;
        try
        {
            // Serialized as its own type, so the fields of the derived DTO are sent.
            response = await httpClient.PostAsync(settingsService.ApiUrl + path, JsonContent.Create(request, request.GetType()));
            // The body is read for failures too, so their message can include it.
            body = await response.Content.ReadAsStringAsync();
        }
        catch (TaskCanceledException e)
        {
            throw new ApiException($"API {path}: timeout", ApiRequestError.Timeout, e);
        }
        catch (HttpRequestException e)
        {
            throw new ApiException($"API {path}: no answer", ApiRequestError.ConnectionError, e);
        }

        if (response.IsSuccessStatusCode)
        {
            try
            {
                // An empty body returns null to the caller; PirepService, for one, turns that into
                // its own ApiException.
                return body.Length == 0 ? null : JsonSerializer.Deserialize<T>(body, JsonSerializerOptions.Web);
            }
            catch (JsonException e)
            {
                throw new ApiException($"API {path}: invalid answer", ApiRequestError.Unknown, e);
            }
        }

        // Example: a 401 whose body message is not an ApiRequestError name becomes NotAuthorized
        // through GetRequestError.
        var code = (int)response.StatusCode;
        throw new ApiException($"API {path}: {code} {body}", GetRequestError(code, body));
    }

    /// <summary>
    /// The failure body names the ApiRequestError; without a known name the HTTP code decides.
    /// </summary>
    private static ApiRequestError GetRequestError(int code, string body)
    {
        try
        {
            // TryParse returns false for a null message, so a body without one falls through to
            // the status code. Numeric strings also parse as enum values.
            if (Enum.TryParse(JsonSerializer.Deserialize<FailureResponseDto>(body, JsonSerializerOptions.Web)?.Message, out ApiRequestError error))
            {
                return error;
            }
        }
        catch (JsonException)
        {
        }

        // Example: a 503 with an HTML body fails to parse and gives ServerError, while a 404 gives
        // Unknown.
        return code switch
        {
            401 => ApiRequestError.NotAuthorized,
            >= 500 => ApiRequestError.ServerError,
            _ => ApiRequestError.Unknown
        };
    }
}
