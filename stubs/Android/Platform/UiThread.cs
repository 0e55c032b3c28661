// Stand-in for the Android main (UI) thread and its Looper: one thread with its own
// SynchronizationContext, serving Device.BeginInvokeOnMainThread, Device.StartTimer and the
// animation Ticker, and running the activity lifecycle. Exceptions escaping a posted callback
// are reported through AndroidHost.UnhandledException instead of ending the process.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// One background thread drains a blocking queue of posted callbacks with itself as
    /// SynchronizationContext, in place of Android's Looper; Send posts and blocks until the
    /// callback has run, rethrowing its exception, and StartTimer re-arms a one-shot timer after
    /// each true result.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        private static readonly object Gate = new object();
        private static UiThread current;

        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly ConcurrentDictionary<Timer, bool> timers = new ConcurrentDictionary<Timer, bool>();
        private readonly Thread thread;

        private UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "Android UI thread" };
            thread.Start();
        }

        /// <summary>The UI thread, created on first use.</summary>
        public static UiThread Instance
        {
            get
            {
                lock (Gate)
                    return current ??= new UiThread();
            }
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    AndroidHost.ReportUnhandled(e);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public void Post(Action action) => queue.Add((_ => action(), null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Calls callback on this thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else if (timers.TryRemove(timer, out bool _))
                        timer.Dispose();
                }
            }));
            timers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }
}
