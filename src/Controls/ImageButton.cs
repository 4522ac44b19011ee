using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Button of the settings page (the recording folder button); its handler casts the sender to
    /// Button and reads its Name.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
