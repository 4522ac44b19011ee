namespace MCLiveCapture.Controls
{
    /// <summary>
    /// What a BaseWindow restores of its last placement when it opens.
    /// </summary>
    public enum WindowRestoreMode
    {
        None
    }
}
