using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Caption bar of a BaseWindow template, found there as the part PART_WindowCaption.
    /// </summary>
    public class WindowCaption : ContentControl
    {
    }
}
