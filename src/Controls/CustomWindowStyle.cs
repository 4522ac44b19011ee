namespace MCLiveCapture.Controls
{
    /// <summary>
    /// How a BaseWindow draws its frame.
    /// </summary>
    public enum CustomWindowStyle
    {
        /// <summary>
        /// The system frame.
        /// </summary>
        System,

        /// <summary>
        /// The window's own frame: BaseWindow clips the window to its region and resizes it itself.
        /// </summary>
        Custom
    }
}
