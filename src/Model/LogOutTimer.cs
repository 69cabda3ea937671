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
        /// Per instance, so each timer holds its own token source and constructing another timer
        /// leaves the source this timer cancels through Stop in place.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public LogOutTimer(TimeSpan timeSpan, Action callback)
        {
            _timeSpan = timeSpan;
            _callback = callback;
            // Each timer owns its source, so Stop on this instance cancels only this timer's
            // running callback.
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
