/*
 * Runs an async operation repeatedly, waiting between attempts, until its result passes a validity
 * check or the attempt limit is reached. RetryAsync drives the loop and calls CreateDelay between
 * attempts. CreateDelay uses the caller's fixed delay if one is given, otherwise a step from the
 * escalating table through IncreasingDelayInSeconds, and reports the wait through onError.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

namespace RenveDex.Helpers
{
    public static class RetryHelper
    {
        /// <summary>
        /// Looked up by attempt number: attempt 1 waits 2s, attempt 2 waits 5s, attempt 3 waits
        /// 30s, attempt 4 waits 1 min, and attempt 5 and later wait 2 min.
        /// </summary>
        private static TimeSpan[] DelayPerAttemptInSeconds = {
                                                                TimeSpan.FromSeconds(2),
                                                                TimeSpan.FromSeconds(5),
                                                                TimeSpan.FromSeconds(30),
                                                                TimeSpan.FromMinutes(1),
                                                                TimeSpan.FromMinutes(2),
                                                            };

        public static async Task<T> RetryAsync<T>(
            int maxRetries,
            Func<Task<T>> operation,
            Func<T, bool> isValid,
            Action<string> onError,
            TimeSpan? delay = null)
        {
            if (maxRetries <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxRetries));
            if (operation == null)
                throw new ArgumentNullException(nameof(operation) + " is null");
            if (isValid == null)
                throw new ArgumentNullException(nameof(isValid) + " is null");
            if (onError == null)
                throw new ArgumentNullException(nameof(onError) + " is null");

            var result = default(T);
            var attempts = 0;

            while(true)
            {
                try
                {
                    attempts++;
                    result = await operation();
                    if (isValid(result))
                        break;

                    // An invalid result is retried like a failure, but once the limit is reached
                    // the last invalid result is returned rather than default(T).
                    if (attempts < maxRetries)
                        await CreateDelay(maxRetries, attempts, delay, onError);
                    else
                        break;
                }
                catch (Exception ex)
                {
                    onError(ex.Message);
                    // If the final attempt throws, the loop exits and result holds the value from
                    // the last call that returned, or default(T) if no call returned.
                    if (attempts >= maxRetries)
                        break;
                    await CreateDelay(maxRetries, attempts, delay, onError);
                }
            }

            return result;
        }

        private static Task CreateDelay(int times, int attempts, TimeSpan? delay, Action<string> onError)
        {
            var timeout = delay.HasValue
                ? delay.Value
                : IncreasingDelayInSeconds(attempts);

            onError($"Exception on attempt {attempts} of {times}. Will retry after sleeping for {timeout.TotalSeconds} seconds.");
            return Task.Delay(timeout);
        }

        private static TimeSpan IncreasingDelayInSeconds(int failedAttempts)
        {
            if (failedAttempts <= 0)
                throw new ArgumentOutOfRangeException();

            // The index is the attempt count minus one, so 3 failed attempts selects 30 seconds
            // and 7 falls back to the last entry.
            if (failedAttempts <= DelayPerAttemptInSeconds.Length)
                return DelayPerAttemptInSeconds[failedAttempts - 1];

            return DelayPerAttemptInSeconds.Last();
        }
    }
}
