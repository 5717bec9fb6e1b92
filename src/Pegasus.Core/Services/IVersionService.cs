/*
 * Gives the app version, a version form including the beta, and the beta number, each of which may
 * be null.
 */
namespace Seltera.Pegasus.Services;

public interface IVersionService
{
    string? PegasusVersion { get; }
    string? PegasusVersionWithBeta { get; }
    int? BetaVersion { get; }
}
