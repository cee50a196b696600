/*
 * Keeps one process-wide stopwatch in a static field. StartTimer creates or resumes it, and
 * GetTime pauses it and returns total milliseconds. For example, start, wait 3 s, read 3000; start
 * again, wait 2 s, read 5000. StopTimer discards it, so GetTime returns 0 afterwards.
 */
using System.Diagnostics;

namespace NorlaTia.Utils
{
    public class CardScreenStopWatch
    {
        static Stopwatch stopwatch;

        public static void StartTimer()
		{
            if (stopwatch == null)
                stopwatch = new Stopwatch();
            
            if (!stopwatch.IsRunning)
                stopwatch.Start();
        }

        public static long GetTime()
        {
            long time = 0;

            if(stopwatch != null)
            {
                stopwatch.Stop();
                time = stopwatch.ElapsedMilliseconds;
            }

            return time;
        }

        public static void StopTimer()
        {
            if (stopwatch != null)
            {
                stopwatch.Stop();
                stopwatch = null;
            }
        }
    }
}
