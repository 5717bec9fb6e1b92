/*
 * Declares a single asynchronous call that starts the announcement timer.
 */
namespace Seltera.Pegasus.Services;

public interface IAnnouncementService
{
    Task StartTimer();
}
