/*
 * Wraps the version 1 API. Each endpoint has one asynchronous call that takes a request record and
 * returns a response record, which may be null. The interface also exposes an authentication flag
 * and a call that clears authentication.
 */
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Services;

public interface ISelteraApiV1Client
{
    void ClearAuthentication();
    bool IsAuthenticated { get; }
    Task<AuthResponseDto?> Authenticate(AuthRequestDto authRequestDto);
    Task<UserResponseDto?> User(UserRequestDto userRequestDto);
    Task<PilotResponseDto?> Pilot(PilotRequestDto pilotRequestDto);
    Task<BookingResponseDto?> Booking(BookingRequestDto bookingRequestDto);
    Task<LocationResponseDto?> Location(LocationRequestDto locationRequestDto);
    Task<PositionReportResponseDto?> PositionReport(PositionReportRequestDto positionReportRequestDto);
    Task<PilotReportResponseDto?> PilotReport(PilotReportRequestDto pilotReportRequestDto);
}
