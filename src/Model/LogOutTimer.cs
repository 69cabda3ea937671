using System;
using System.Threading;
using Xamarin.Forms;

namespace QuaveVan.Model
{
    /// <summary>
    /// Repeatedly runs a callback on a fixed interval until stopped.
    /// </summary>
    public class LogOutTimer
    {
        private readonly TimeSpan _timeSpan;
        private readonly Action _callback;
        /// <summary>
        /// Static, so every instance shares one token source; constructing a new timer replaces the
        /// source an earlier timer would cancel through Stop.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;

        public LogOutTimer(TimeSpan timeSpan, Action callback)
        {
            _timeSpan = timeSpan;
            _callback = callback;
            // Creating a timer replaces the shared source, so Stop on any instance cancels only
            // the timer started after this point.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start()
        {
            // Captured locally so the tick keeps checking the source in place at Start, even after
            // Stop swaps in a fresh one.
            var cts = _cancellationTokenSource;

            Device.StartTimer(_timeSpan,
                () =>
                {
                    if (cts.IsCancellationRequested)
                    {
                        return false;
                    }
                    // The callback runs on each tick, first after one full interval, not at Start.
                    _callback.Invoke();
                    // Returning true keeps the platform timer repeating; only cancellation ends
                    // it.
                    return true;
                });
        }

        public void Stop()
        {
            // Swaps in a fresh source before cancelling the old one, so a later Start gets an
            // uncancelled token while the running timer stops on its next tick.
            Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource()).Cancel();
        }

    }
}
