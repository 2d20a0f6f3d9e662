using System;
using System.Threading;

namespace ZALRAZO.Utils.Threading
{
    /// <summary>
    /// A worker thread with a cooperative stop: the body polls <see cref="requestTerminate"/> and
    /// <see cref="terminated"/> is signalled when it is done (by the body, or at the latest when it
    /// returns). <see cref="Dispose"/> asks the body to stop and waits up to
    /// <see cref="terminateWaitDelay"/> seconds for it; a body still running after that is aborted.
    /// </summary>
    public class Thread : IDisposable
    {
        /// <summary>
        /// Seconds Dispose waits for the body to end.
        /// </summary>
        public int terminateWaitDelay = 1;

        public readonly ManualResetEvent requestTerminate = new ManualResetEvent(false);
        public readonly ManualResetEvent terminated = new ManualResetEvent(false);

        System.Threading.Thread _thread;

        public bool threadIsAlive
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        /// <summary>
        /// Prepares the thread without starting it; <see cref="Start()"/> runs it.
        /// </summary>
        public void Create(ThreadStart start, ThreadPriority priority)
        {
            if (_thread != null)
                throw new InvalidOperationException("Thread already created");
            requestTerminate.Reset();
            terminated.Reset();
            _thread = new System.Threading.Thread(() =>
            {
                try
                {
                    start();
                }
                finally
                {
                    terminated.Set();
                }
            });
            _thread.IsBackground = true;
            _thread.Priority = priority;
        }

        public void Start()
        {
            _thread.Start();
        }

        public void Start(ThreadStart start, ThreadPriority priority)
        {
            Create(start, priority);
            Start();
        }

        public void Dispose()
        {
            requestTerminate.Set();
            if (_thread == null)
                return;
            if (_thread.IsAlive && _thread != System.Threading.Thread.CurrentThread)
            {
                if (!terminated.WaitOne(terminateWaitDelay * 1000) && _thread.IsAlive)
                {
                    try
                    {
                        _thread.Abort();
                    }
                    catch (Exception)
                    {
                        // Abort is not supported on every runtime; the thread is a background one.
                    }
                }
            }
        }
    }
}
