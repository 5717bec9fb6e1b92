/*
 * Declares one asynchronous call that sends a finished pilot report.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IPirepService
{
    Task SendPirep(PilotReport pilotReport);
}
