namespace MCLiveCapture.Controls
{
    /// <summary>
    /// What a BaseWindow restores of its last placement when it opens.
    /// </summary>
    public enum WindowRestoreMode
    {
        /// <summary>
        /// Nothing: the window opens where its own settings put it.
        /// </summary>
        None
    }
}
