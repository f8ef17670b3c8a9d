/*
 * The background loop that delivers the log lines queued in LogSender to the vendor's server every
 * few seconds. Start runs it once; Stop delivers what is left, ends it and waits for it, and does
 * nothing when the loop is not running, so both exit hooks may call it.
 */
using System.Threading;
using Common.Utils;

namespace ClubGGGui.Utils
{
    public static class MessageLoop
    {
        private const int DELIVERY_PERIOD_MS = 5000;

        private static readonly object _lock = new object();
        private static readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private static Thread _thread;

        public static void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                    return;
                _stopEvent.Reset();
                _thread = new Thread(Run) { IsBackground = true };
                _thread.Start();
            }
        }

        public static void Stop()
        {
            Thread thread;
            lock (_lock)
            {
                thread = _thread;
                _thread = null;
            }
            if (thread == null)
                return;
            _stopEvent.Set();
            thread.Join();
        }

        private static void Run()
        {
            while (!_stopEvent.WaitOne(DELIVERY_PERIOD_MS))
            {
                LogSender.Instance.SendQueued();
            }
            LogSender.Instance.SendQueued();
        }
    }
}
