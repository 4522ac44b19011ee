using System.ComponentModel;

namespace MCLiveCapture
{
    /// <summary>
    /// The main window's view model (its DataContext): the encoder codes, the start of the record
    /// window, and flags shared with the screen-region overlay and the settings page.
    /// </summary>
    public class MainModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Encoder type codes taken by the capture engine's StartRecord and by Profile.dll.
        /// </summary>
        public static readonly int IntelEncoder = 1;
        public static readonly int CudaEncoder = 2;
        public static readonly int AMFEncoder = 3;

        private static MainModel _instance = null;

        private bool _isShowScreenShootRect = false;
        private bool _isSettingsPageStayOpen = false;

        public static MainModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainModel();
                }
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Call once after the main window is shown; shows the record window owned by it.
        /// </summary>
        public void Init()
        {
            SmallWindow.Instance.Owner = MainWindow.Instance;
            SmallWindow.Instance.Show();
        }

        /// <summary>
        /// Whether the screen-region overlay is shown; a followed window's rect is traced only while it is.
        /// </summary>
        public bool IsShowScreenShootRect
        {
            get
            {
                return _isShowScreenShootRect;
            }
            set
            {
                if (_isShowScreenShootRect != value)
                {
                    _isShowScreenShootRect = value;
                    OnPropertyChanged("IsShowScreenShootRect");
                }
            }
        }

        /// <summary>
        /// Set while a dialog started from the settings page is up, so the page stays open.
        /// </summary>
        public bool IsSettingsPageStayOpen
        {
            get
            {
                return _isSettingsPageStayOpen;
            }
            set
            {
                if (_isSettingsPageStayOpen != value)
                {
                    _isSettingsPageStayOpen = value;
                    OnPropertyChanged("IsSettingsPageStayOpen");
                }
            }
        }
    }
}
