/*
 * Runs a callback again and again on the Xamarin.Forms device timer, at a fixed interval, until it
 * is stopped. Start hands the timer the cancellation source that is current at that moment. Stop
 * swaps in a fresh source and cancels the old one, so that loop ends at its next tick even if
 * Start is called again first. IsRunning also ends the loop after a callback returns.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace PrileFen
{
    public class TPTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;

        private CancellationTokenSource cancellation;

        public TPTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get { return _isRunning;  }
            set
            {
                _isRunning = value;
            }
        }

        public void Start()
        {
            IsRunning = true;
            var cts = cancellation;
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested)
                {
                    return false;
                }

                callback.Invoke();

                return IsRunning; // runs again, or not
            });
        }

        public void Stop()
        {
            IsRunning = false;
            // The swap comes before the cancel so the next Start gets an uncancelled source, while
            // any earlier loop still holds the one being cancelled.
            var cts = Interlocked.Exchange(ref cancellation, new CancellationTokenSource());
            cts.Cancel();
        }
    }
}
