/*
 * Wraps one screen capture device as a tab item. Refresh assigns the device and a one-based
 * header, and the device setter passes the device to this item's ScreenPropertySetControl as its
 * DataContext. Header and IsSelected raise a change notification only when the new value differs
 * from the old one.
 */
namespace MCLiveCapture.Controls
{
    public class ScreenCaptureItem:INotifyModelBase
    {
        private MCLiveCaptureDevice _device= null;
        /// <summary>
        /// Created once per item and kept; only its DataContext changes when the device is
        /// replaced.
        /// </summary>
        private ScreenPropertySetControl _content = new ScreenPropertySetControl();

        private string _header = string.Empty;
        private bool _isSelected = false;

        public ScreenCaptureItem()
        {
        }
        public void Refresh(MCLiveCaptureDevice device,int nIndex)
        {
            Device = device;
            // Index 0 gives header "1", and index 2 gives "3".
            Header = (nIndex + 1).ToString();
        }
        public string Header
        {
            get { return _header; }
            set
            {
                if (_header != value)
                {
                    _header = value;
                    OnPropertyChanged("Header");
                }
            }
        }

        public ScreenPropertySetControl Content
        {
            get { return _content; }
        }

        public MCLiveCaptureDevice Device
        {
            get { return _device; }
            set
            {
                if (_device != value)
                {
                    _device = value;
                    _content.DataContext = _device;
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
