namespace TouchTracking
{
    /// <summary>
    /// Specifies an enumeration of the possible touch actions.
    /// </summary>
    public enum TouchActionType
    {
        /// <summary>
        /// When a new touch has been recognized.
        /// </summary>
        Entered,

        /// <summary>
        /// When a touch has been pressed.
        /// </summary>
        Pressed,

        /// <summary>
        /// When a touch has moved.
        /// </summary>
        Moved,

        /// <summary>
        /// When a touch has been released.
        /// </summary>
        Released,

        /// <summary>
        /// When a touch is no longer valid.
        /// </summary>
        Exited,

        /// <summary>
        /// When a touch has been cancelled.
        /// </summary>
        Cancelled
    }
}
