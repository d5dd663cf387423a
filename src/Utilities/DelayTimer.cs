/*
 * Timing helpers. UnixTimeMillis reads the UTC clock, and MeasureSpinCount counts how many
 * yield-and-check rounds the caller completes while a second thread sleeps for the given delay.
 * FillRandomBytes mixes System.Random output with that count and the clock into each byte.
 */
using System;
using System.Threading;

namespace Utilities
{
    public class DelayTimer
    {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1);

        private int delayMilliseconds;

        private bool finished;

        private object syncRoot;

        private DelayTimer(int delayMilliseconds)
        {
            this.delayMilliseconds = delayMilliseconds;
            finished = false;
            syncRoot = new object();
        }

        public static long UnixTimeMillis()
        {
            return (long)(DateTime.UtcNow - DelayTimer.unixEpoch).TotalMilliseconds;
        }

        public static void FillRandomBytes(byte[] buffer, int offset, int count)
        {
            Random random = new Random();
            for (int i = offset; i < offset + count; i++)
            {
                long value = ((long)random.Next() << 32) + random.Next();
                // Each byte waits for a 10 ms measurement, so filling count bytes takes at least
                // count × 10 ms; the byte cast below keeps the low 8 bits.
                value ^= DelayTimer.MeasureSpinCount(10);
                value ^= DelayTimer.UnixTimeMillis();
                buffer[i] = (byte)value;
            }
        }

        public static int MeasureSpinCount(int delayMilliseconds)
        {
            int spinCount = 0;
            DelayTimer timer = new DelayTimer(delayMilliseconds);
            Thread thread = new Thread(new ThreadStart(timer.Finish));
            // The sleeping thread runs one priority step above its starting level.
            thread.Priority += 1;
            thread.Start();
            bool done = false;
            while (!done)
            {
                spinCount++;
                // Sleep(0) gives up the time slice, so the count depends on scheduling.
                Thread.Sleep(0);
                object lockObject;
                // finished is read and written only under syncRoot, so the spinning thread sees
                // the write made by Finish.
                Monitor.Enter(lockObject = timer.syncRoot);
                try
                {
                    done = timer.finished;
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }
            return spinCount;
        }

        public void Finish()
        {
            Thread.Sleep(delayMilliseconds);
            object lockObject;
            Monitor.Enter(lockObject = syncRoot);
            try
            {
                finished = true;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
    }
}
