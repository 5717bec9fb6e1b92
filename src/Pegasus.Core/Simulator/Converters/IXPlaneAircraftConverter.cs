/*
 * Builds aircraft info from X-Plane name, type, description and file paths.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Simulator.Converters;

public interface IXPlaneAircraftConverter
{
    AircraftInfo GetAircraft(string name, string type, string description, string relativePath, string liveryPath);
}
