/*
 * Formats a stopwatch's elapsed time as hours:minutes:seconds:milliseconds; for example, 65.042
 * seconds gives "00:01:05:042". Whole days are not shown.
 */
namespace EvmeDex.Enroll
{
	using System;
	using System.Diagnostics;

	public static class StopWatchExtensions
	{
		public static string FormatElapsedTime([NotNull] this Stopwatch watch)
		{
			if (watch == null)
			{
				throw new ArgumentNullException("watch");
			}

			return string.Format(
				"{0}:{1}:{2}:{3}",
				watch.Elapsed.Hours.ToString("D2"),
				watch.Elapsed.Minutes.ToString("D2"),
				watch.Elapsed.Seconds.ToString("D2"),
				watch.Elapsed.Milliseconds.ToString("D3"));
		}
	}
}
