/*
 * Keeps an NTP-derived clock offset so GetDateTimeNowUtc can return corrected UTC. StartTimer
 * queries the configured host immediately and then every five minutes on a thread-pool timer.
 * Until the first success the offset is zero, and a failed query keeps the last good offset.
 */
using Cave.Net.Ntp;

using Microsoft.Extensions.Logging;

namespace Seltera.Pegasus.Services
{
    public class TimeService(ILogger<TimeService> logger, ISettingsService settingsService) : ITimeService
    {
        private readonly ILogger logger = logger;

        private TimeSpan localClockOffset = TimeSpan.Zero;

        private System.Threading.Timer? timer;

        public DateTime GetDateTimeNowUtc()
        {
            // For example, with an offset of +2 seconds this returns the system UTC time plus 2
            // seconds.
            return DateTime.UtcNow + localClockOffset;
        }

        public void StartTimer()
        {
            // The field keeps the timer referenced so it keeps firing.
            timer = new System.Threading.Timer(_ =>
            {
                UpdateTime();
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// Timeouts are logged as warnings and other failures as errors. Neither failure is
        /// rethrown, which would otherwise surface on the timer thread.
        /// </summary>
        private void UpdateTime()
        {
            try
            {
                var ntpPacket = NtpClient.Query(settingsService.NtpHost);
                localClockOffset = ntpPacket.LocalClockOffset;

                logger.LogDebug($"Local clock offset: {localClockOffset}");
            }
            catch (TimeoutException timeoutException)
            {
                logger.LogWarning(timeoutException, "Timeout during NTP operation");
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Exception during NTP operation");
            }
        }
    }
}
