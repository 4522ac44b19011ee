/*
 * Shows a styled message box. Its title-bar close control and main button are chosen through
 * TitleType and ButtonType, which the Loaded handler turns into control visibility. The static
 * ShowMessage overloads build and show it. The modal path marks it as a dialog, so its buttons set
 * DialogResult, which closes it and becomes the return value; modeless windows simply close. Each
 * instance follows Settings.Instance.IsStayOnTop for its Topmost state until it closes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.ComponentModel;

namespace MCLiveCapture
{
    /// <summary>
    /// Interaction logic for WarnWindow.xaml
    /// </summary>
    public partial class WarnWindow : Controls.CustomWindowBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// These values are applied in CustomWindowBase_Loaded, so they must be set before the
        /// window is shown.
        /// </summary>
        private string _contentString = string.Empty;
        private TitleType _titleType = TitleType.None;
        private ButtonType _buttonType = ButtonType.None;
        private bool _progressBarVis = false;
        private bool _titleVis = true;
        /// <summary>
        /// Set only on the modal ShowMessage path; decides whether the buttons set DialogResult or
        /// close the window.
        /// </summary>
        private bool _isDialog = false;
        public WarnWindow()
        {
            InitializeComponent();

            Settings.Instance.PropertyChanged += new PropertyChangedEventHandler(OnSettingsPropertyChanged);
            // Detaching on close keeps the shared Settings object from holding this window and
            // calling RefreshTopMost on it.
            Closed += (s, e) => Settings.Instance.PropertyChanged -= OnSettingsPropertyChanged;
            RefreshTopMost();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsStayOnTop")
            {
                RefreshTopMost();
            }
        }

        private void RefreshTopMost()
        {
            this.Topmost = Settings.Instance.IsStayOnTop;
        }

        /// <summary>
        /// Shows modally and returns true for the OK button, and false for the close button or when
        /// no result was set. A non-empty title replaces the label text and colors it with the
        /// Skin02_WarnDialogLabelForeground_Brush resource.
        /// </summary>
        public static bool ShowMessage(string contentStr, Window owner, TitleType ttype, ButtonType btype, string titleStr)
        {
            WarnWindow dlg = new WarnWindow();
            dlg.ContentString = contentStr;
            dlg.Owner = owner;
            dlg.TitleType = ttype;
            dlg.ButtonType = btype;
            if (!string.IsNullOrEmpty(titleStr))
            {
                dlg.warnLabel.Content = titleStr;
                dlg.warnLabel.Foreground = Application.Current.FindResource("Skin02_WarnDialogLabelForeground_Brush") as Brush;
            }
            dlg._isDialog = true;
            dlg.ShowDialog();
            return dlg.DialogResult.HasValue ? dlg.DialogResult.Value : false;
        }

        /// <summary>
        /// Shortcut with a close control, an OK button and the default title.
        /// </summary>
        public static bool ShowMessage(string contentStr, Window owner)
        {
            return WarnWindow.ShowMessage(contentStr, owner, TitleType.CloseButton, ButtonType.OKButton, null);
        }
        /// <summary>
        /// Modeless variant that also reveals Button_Update, whose click starts a purchase. Show
        /// returns at once, so the result is read while still unset and false is returned.
        /// </summary>
        public static bool ShowUpgradeMessage(string contentStr)
        {
            WarnWindow dlg = new WarnWindow();
            dlg.ContentString = contentStr;
            dlg.TitleType = TitleType.CloseButton;
            dlg.ButtonType = ButtonType.OKButton;
            dlg.Button_Update.Content = StringTranslator.GetString("Update_Content");
            dlg.Button_Update.Visibility = Visibility.Visible;
            dlg.Show();
            return dlg.DialogResult.HasValue ? dlg.DialogResult.Value : false;
        }

        /// <summary>
        /// Modeless message with no owner; for the same reason it returns false.
        /// </summary>
        public static bool ShowMessage(string contentStr)
        {
            WarnWindow dlg = new WarnWindow();
            dlg.ContentString = contentStr;
            dlg.TitleType = TitleType.CloseButton;
            dlg.ButtonType = ButtonType.OKButton;
            dlg.Show();
            return dlg.DialogResult.HasValue ? dlg.DialogResult.Value : false;
        }
        /// <summary>
        /// DialogResult may only be set on a window shown modally, so modeless windows close
        /// directly instead.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_isDialog)
            {
                this.DialogResult = true;
            }
            else
            {
                this.Close();
            }

        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (_isDialog)
            {
                this.DialogResult = false;
            }
            else
            {
                this.Close();
            }
        }
        /// <summary>
        /// Applies the configured types: CloseButton reveals the title close control, and every
        /// listed button type reveals Button_OK, relabeling it for Update and Install. The message
        /// text is copied into content here, at load.
        /// </summary>
        private void CustomWindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            #region titleType
            switch (_titleType)
            {
                case TitleType.CloseButton:
                    Title_close.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            #endregion
            #region buttonType
            switch (_buttonType)
            {
                case ButtonType.OKButton:
                    Button_OK.Visibility = Visibility.Visible;
                    break;
                case ButtonType.UpdateButton:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Content = StringTranslator.GetString("Update_Content");
                    break;
                case ButtonType.InstallButton:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Content = StringTranslator.GetString("Install_Content");
                    break;
                default:
                    break;
            }
            #endregion
            content.Text = _contentString;
            Activate();
        }
        /// <summary>
        /// These setters notify only when the value actually changes.
        /// </summary>
        public string ContentString
        {
            get { return _contentString; }
            set
            {
                if (_contentString != value)
                {
                    _contentString = value;
                    OnPropertyChanged("ContentString");
                }
            }
        }
        public TitleType TitleType
        {
            get { return _titleType; }
            set
            {
                if (_titleType != value)
                {
                    _titleType = value;
                    OnPropertyChanged("TitleType");
                }
            }
        }
        public ButtonType ButtonType
        {
            get { return _buttonType; }
            set
            {
                if (_buttonType != value)
                {
                    _buttonType = value;
                    OnPropertyChanged("ButtonType");
                }
            }
        }
        public bool ProgressBarVis
        {
            get { return _progressBarVis; }
            set
            {
                if (_progressBarVis != value)
                {
                    _progressBarVis = value;
                    OnPropertyChanged("ProgressBarVis");
                }
            }
        }

        public bool TitleVis
        {
            get { return _titleVis; }
            set
            {
                if (_titleVis != value)
                {
                    _titleVis = value;
                    OnPropertyChanged("TitleVis");
                }
            }
        }

        /// <summary>
        /// Starts the purchase flow against the main window, then closes this message.
        /// </summary>
        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            PurchaseMCC.TryToPurchase(MainWindow.Instance, "Lite Upgrade");
            this.Close();
        }
    }
}
