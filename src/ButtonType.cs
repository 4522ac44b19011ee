namespace MCLiveCapture
{
    /// <summary>
    /// Which button WarnWindow shows under its message.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>No button.</summary>
        None,
        /// <summary>An OK button.</summary>
        OKButton,
        /// <summary>The button, captioned Update.</summary>
        UpdateButton,
        /// <summary>The button, captioned Install.</summary>
        InstallButton
    }
}
