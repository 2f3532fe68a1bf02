namespace ValriRen.NVR.UI.ProgressUI
{
    /// <summary>
    /// Reports a message to the progress dialog; returns true when the user asked to cancel.
    /// </summary>
    public delegate bool ProgressUIUpdateCallbackDelegate(string message);

    /// <summary>
    /// The work run by a progress dialog, given its state and the update callback; returns the result.
    /// </summary>
    public delegate bool ProgressCallbackDelegate(object state, ProgressUIUpdateCallbackDelegate async_cb);
}
