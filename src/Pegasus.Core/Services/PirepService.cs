using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Sends the report; any failure is thrown so the pilot can send again.
/// </summary>
public class PirepService(ILogger<PirepService> logger, ISelteraApiV1Client selteraApiClient, IPilotReportConverter pilotReportConverter) : IPirepService
{
    public async Task SendPirep(PilotReport pilotReport)
    {
        var response = await selteraApiClient.PilotReport(pilotReportConverter.ConvertPilotReportRequest(pilotReport))
            ?? throw new ApiException("API pirep: no answer body", ApiRequestError.Unknown);

        logger.LogInformation("PIREP {PirepId} sent: {PirepUrl}", response.PirepId, response.PirepUrl);
    }
}
