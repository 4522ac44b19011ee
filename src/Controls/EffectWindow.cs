namespace MCLiveCapture.Controls
{
    /// <summary>
    /// The AR-sticker effects: the sticker library the settings panel's "AR Stickers" tab shows.
    /// </summary>
    public static class EffectWindow
    {
        /// <summary>
        /// Loads the sticker library and the sample stickers beside the program, before the main window shows.
        /// </summary>
        public static void InitStichers()
        {
            FilterConfigureUtils.LoadStickers();
        }
    }
}
