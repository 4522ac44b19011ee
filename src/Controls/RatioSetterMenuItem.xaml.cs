using System.Windows.Controls;

namespace MCLiveCapture.Controls
{
    /// <summary>
    /// Label in the corner of the capture-region overlay that shows the region's size.
    /// </summary>
    public partial class RatioSetterMenuItem : UserControl
    {
        public RatioSetterMenuItem()
        {
            InitializeComponent();
        }

        public void SetWidthHeight(int width, int height)
        {
            SizeText.Text = string.Format("{0} x {1}", width, height);
        }
    }
}
