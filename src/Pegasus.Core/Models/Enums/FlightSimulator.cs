/*
 * Identifies the simulator in use, grouped as Microsoft Flight Simulator editions, Prepar3D
 * versions and X-Plane versions. Unknown is the default value, zero. ISentryService turns a value
 * into a name.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum FlightSimulator
{
    Unknown,
    
    MicrosoftFlightSimulator2004,
    MicrosoftFlightSimulatorXRtm,
    MicrosoftFlightSimulatorXSp1,
    MicrosoftFlightSimulatorXSp2,
    MicrosoftFlightSimulatorXAccelerationPack,
    MicrosoftFlightSimulatorXSteamEdition,
    MicrosoftFlightSimulator2020,
    MicrosoftFlightSimulator2024,

    Prepar3Dv1,
    Prepar3Dv2,
    Prepar3Dv3,
    Prepar3Dv4,
    Prepar3Dv5,
    Prepar3Dv6,

    XPlane10,
    XPlane11,
    XPlane12
}
