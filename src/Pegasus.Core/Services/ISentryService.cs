/*
 * Sets the Sentry scope from a user and pilot or from an email, reports aircraft tags and gives a
 * name for a simulator value.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public interface ISentryService
{
    void ConfigureScope(User? user, Pilot? pilot);
    void ConfigureScope(string email);
    void ReportAircraftData(List<(string Name, string Value)> tags);
    string GetSimulatorName(FlightSimulator flightSimulator);
}
