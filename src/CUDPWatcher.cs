using System.Timers;

namespace CommLibrary
{
    /// <summary>
    /// Watchdog of one update stream. Once armed by runWahter, it must be armed again or stopped
    /// within timeoutSeconds; otherwise it sets isError and raises onUDPWahterEventChange with
    /// appID and devID, so that its handler sends the segment again. It keeps raising every
    /// timeoutSeconds while nothing arrives, at most maxTimes times until stopped or reset.
    /// </summary>
    public class CUDPWatcher
    {
        public delegate void UDPWatcherEvent(int appid, int devid);
        public event UDPWatcherEvent onUDPWahterEventChange;

        public int appID;
        public int devID;
        public bool isError;
        public int progress;

        private readonly int maxTimes;
        private int times;
        private readonly Timer timer;

        public CUDPWatcher(int maxTimes, int timeoutSeconds)
        {
            this.maxTimes = maxTimes;
            timer = new Timer(timeoutSeconds * 1000);
            timer.Elapsed += timer_Elapsed;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (timer)
            {
                if (times >= maxTimes)
                {
                    timer.Stop();
                    return;
                }
                times++;
                isError = true;
                if (times == maxTimes)
                    timer.Stop();
            }
            System.Diagnostics.Debug.WriteLine("watcher timeout {0} after chunk {1}", times, progress);
            onUDPWahterEventChange?.Invoke(appID, devID);
        }

        /// <summary>
        /// Arms the watcher, or restarts its countdown.
        /// </summary>
        public void runWahter()
        {
            lock (timer)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// The last chunk arrived: the stream is quiet and the next segment starts afresh.
        /// </summary>
        public void stopWatcher()
        {
            lock (timer)
            {
                timer.Stop();
                times = 0;
                isError = false;
            }
        }

        public void setProgress(int index)
        {
            progress = index;
        }

        public void resetUDPWatcher()
        {
            stopWatcher();
            progress = 0;
        }
    }
}
