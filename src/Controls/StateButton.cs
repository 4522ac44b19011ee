using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Button of the window captions, the source tiles and the sticker categories. Callers use
    /// only what Button gives it (Click, Content, ToolTip, Name), so it keeps Button's look.
    /// </summary>
    public class StateButton : Button
    {
    }
}
