namespace MCLiveCapture
{
    /// <summary>
    /// The latest release the update list names for this product and platform.
    /// </summary>
    public class UpdateInfo
    {
        public string Product { get; set; }

        /// <summary>
        /// "x86" or "x64".
        /// </summary>
        public string ActiveTarget { get; set; }

        /// <summary>
        /// Dotted; null when no entry matched.
        /// </summary>
        public string Version { get; set; }

        public string DownloadURL { get; set; }
    }
}
