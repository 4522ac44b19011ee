namespace MCLiveCapture
{
    /// <summary>
    /// What WarnWindow shows in its title bar.
    /// </summary>
    public enum TitleType
    {
        None,
        CloseButton
    }
}
