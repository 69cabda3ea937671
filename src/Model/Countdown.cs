/*
 * Counts down to EndDate on the Xamarin.Forms device timer, publishing the remaining time as a
 * bindable property and raising Ticked on each interval, then Completed once before the timer
 * stops.
 */
using System;
using Xamarin.Forms;

namespace QuaveVan.Model
{
    public class Countdown : BindableObject
    {
        TimeSpan _remainTime;

        public DateTime EndDate { get; set; }

        public TimeSpan RemainTime
        {
            get => _remainTime;
            private set
            {
                _remainTime = value;
                OnPropertyChanged(nameof(RemainTime));
            }
        }

        public event Action Completed;
        public event Action Ticked;

        public void Start(int seconds = 1)
        {
            Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
            {
                RemainTime = EndDate - DateTime.Now;

                // With 1.4 s left it ticks; with 0.9 s or an EndDate already past, the remainder
                // is not above 1, so Completed fires and false ends the timer loop.
                var notComplited = RemainTime.TotalSeconds > 1;

                if (notComplited)
                    Ticked?.Invoke();
                else
                    Completed?.Invoke();

                return notComplited;
            });
        }
    }
}
