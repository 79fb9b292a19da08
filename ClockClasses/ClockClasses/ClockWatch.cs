/*
 * Times intervals: Stop pauses the stopwatch and stores in timeDiff the running milliseconds since
 * the previous Stop, while TempStop pauses without recording anything.
 */
using System.Diagnostics;

namespace ClockClasses
{
    public class ClockWatch
    {
        protected Stopwatch watch = new Stopwatch();
        protected long lastTime = 0;
        public long timeDiff;

        public ClockWatch()
        {

        }

        public void Start()
        {
            watch.Start();
        }

        public void TempStop()
        {
            watch.Stop();
        }

        public void Stop()
        {
            watch.Stop();
            timeDiff = watch.ElapsedMilliseconds - lastTime;
            lastTime = watch.ElapsedMilliseconds;
        }
    }
}
