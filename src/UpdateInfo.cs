namespace MCLiveCapture
{
    /// <summary>
    /// The latest release the update list names for this product and platform.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Product name the entry is for.
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Platform the entry is for ("x86" or "x64").
        /// </summary>
        public string ActiveTarget { get; set; }

        /// <summary>
        /// Version of the release, dotted; null when no entry matched.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Where the installer of the release is downloaded from.
        /// </summary>
        public string DownloadURL { get; set; }
    }
}
