using IPPCS;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace MCLiveCapture
{
    /// <summary>
    /// Class DownloadLibraryItem.
    /// </summary>
    public static class DownloadLibraryItem
    {
        /// <summary>
        /// Downloads the specified item_id.
        /// </summary>
        /// <param name="item_id">The item_id.</param>
        /// <param name="downloadKey">The downloadKey.</param>
        /// <param name="downloadPath">The download path.</param>
        /// <param name="async">if set to <c>true</c> [async].</param>
        /// <returns><c>true</c> if operated succeed.</returns>
        public static bool Download(string item_id, string downloadKey, string downloadPath, bool async)
        {
            // A null id or key returns false without calling the adapter. downloadPath is passed
            // on unchanged, even when null.
            if (item_id == null || downloadKey == null)
                return false;

            return (IPPAdapter.Install(item_id, downloadKey, downloadPath, null, async, null) == IPP_Result.IPP_R_OK);
        }
    }
}
