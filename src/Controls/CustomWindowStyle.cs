namespace MCLiveCapture.Controls
{
    /// <summary>
    /// How a BaseWindow draws its frame.
    /// </summary>
    public enum CustomWindowStyle
    {
        System,

        Custom
    }
}
