namespace MCLiveCapture
{
    /// <summary>
    /// What WarnWindow shows in its title bar.
    /// </summary>
    public enum TitleType
    {
        /// <summary>No button.</summary>
        None,
        /// <summary>A close button.</summary>
        CloseButton
    }
}
