namespace TouchTracking
{
    /// <summary>
    /// Delegate defined for TouchAction event.
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="args">TouchActionEventArgs arguments</param>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
