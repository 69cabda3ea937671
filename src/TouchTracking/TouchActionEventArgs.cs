using System;
using Xamarin.Forms;

namespace TouchTracking
{
    /// <summary>
    /// One touch: which finger (Id), what it did and where.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location)
        {
            Id = id;
            Type = type;
            Location = location;
        }

        public long Id { get; }
        public TouchActionType Type { get; }
        public Point Location { get; }
    }
}
