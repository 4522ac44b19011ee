namespace MCLiveCapture
{
    /// <summary>
    /// Which button WarnWindow shows under its message.
    /// </summary>
    public enum ButtonType
    {
        None,
        OKButton,
        UpdateButton,
        InstallButton
    }
}
