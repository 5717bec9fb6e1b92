/*
 * Builds aircraft info for a given simulator from the name, livery, type, model, airline and path
 * strings.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Simulator.Converters;

public interface IFsuipcSimConnectAircraftConverter
{
    AircraftInfo GetAircraft(FlightSimulator simulator, string name, string livery, string type, string model, string airline, string path);
}
