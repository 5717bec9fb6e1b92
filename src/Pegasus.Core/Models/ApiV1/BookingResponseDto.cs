/*
 * Response that carries a single booking on top of the base response.
 */
namespace Seltera.Pegasus.Models.ApiV1;

public class BookingResponseDto : ResponseDto
{
    public BookingDto Booking { get; set; }
}
