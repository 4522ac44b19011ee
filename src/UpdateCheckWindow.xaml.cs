/*
 * Drives a small update dialog through a series of steps, each keyed on the text of its single
 * step button. After CheckUpdate the button reads OK, which closes the window, or Download.
 * Download or Retry starts the shared UpdateManager download; completion switches the button to
 * Next, and failure switches it to Retry. Next switches it to Install, and Install launches the
 * downloaded installer. Progress, completion and failure arrive through handlers attached to the
 * singleton's WebClient and failure event when the window loads, and detached when it unloads or
 * closes. Four notifying properties hold the displayed state.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace MCLiveCapture
{
    /// <summary>
    /// Interaction logic for UpdateCheckWindow.xaml
    /// </summary>
    public partial class UpdateCheckWindow : Controls.CustomWindowBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; without listeners nothing happens.
        /// </summary>
        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Translated button labels; Button_Click compares StepButtonContent against these to tell
        /// which step the dialog is on, so each step needs a distinct label.
        /// </summary>
        private string OkStr = StringTranslator.GetString("OK_Content");
        private string DownloadStr = StringTranslator.GetString("DownloadString");
        private string DownloadingStr = StringTranslator.GetString("DownloadingString");
        private string RetryStr = StringTranslator.GetString("RetryString");
        private string NextStr = StringTranslator.GetString("NextString");
        private string InstallStr = StringTranslator.GetString("InstallString");

        private string _contentString = StringTranslator.GetString("CheckUpdateStr");
        private bool _progressBarVis = false;
        /// <summary>
        /// Starts as the OK label, so a window whose check found no update closes on the first
        /// click.
        /// </summary>
        private string _stepButtonContent = StringTranslator.GetString("OK_Content");
        private bool _stepButtonIsEnabled = true;
        public UpdateCheckWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(UpdateCheckWindow_Loaded);
            Unloaded += new RoutedEventHandler(UpdateCheckWindow_Unloaded);
            // Closing also detaches the download handlers; the null args are fine because the
            // handler does not read them.
            Closed += (s, e) => UpdateCheckWindow_Unloaded(s, null);
        }

        /// <summary>
        /// Runs the check synchronously and sets the message. When an update exists, the message
        /// embeds the new version and the step button becomes Download. Returns true only when a
        /// newer version was found.
        /// </summary>
        public bool CheckUpdate()
        {
            bool retData = UpdateManager.Instance.CheckUpdate();

            if (retData == false)
            {
                ContentString = StringTranslator.GetString("IsLatestLiteString");
            }
            else
            {
                ContentString = string.Format(StringTranslator.GetString("NotLatestLiteString"), UpdateManager.Instance.UpdateInfo.Version);
                StepButtonContent = this.DownloadStr;
            }

            return retData;
        }

        /// <summary>
        /// Detaches from the long-lived UpdateManager singleton, so its WebClient and event stop
        /// calling into this window once it is gone.
        /// </summary>
        void UpdateCheckWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            UpdateManager.Instance.DownLoadClient.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(DownloadCompletedCallback);
            UpdateManager.Instance.DownLoadClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(DownloadProgressCallback);
            UpdateManager.Instance.DownLoadExceptionThrowed -= new RoutedEventHandler(Instance_DownLoadExceptionThrowed);
        }

        /// <summary>
        /// Detaching before attaching keeps a repeated Loaded event from subscribing the same
        /// handlers twice. Delegate equality on target and method lets the newly created delegates
        /// remove the earlier ones.
        /// </summary>
        void UpdateCheckWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateManager.Instance.DownLoadClient.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(DownloadCompletedCallback);
            UpdateManager.Instance.DownLoadClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(DownloadProgressCallback);
            UpdateManager.Instance.DownLoadExceptionThrowed -= new RoutedEventHandler(Instance_DownLoadExceptionThrowed);

            UpdateManager.Instance.DownLoadClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadCompletedCallback);
            UpdateManager.Instance.DownLoadClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(DownloadProgressCallback);
            UpdateManager.Instance.DownLoadExceptionThrowed += new RoutedEventHandler(Instance_DownLoadExceptionThrowed);
        }

        /// <summary>
        /// Raised when the download could not be started; hides the bar, re-enables the button and
        /// offers Retry.
        /// </summary>
        void Instance_DownLoadExceptionThrowed(object sender, RoutedEventArgs e)
        {
            this.ProgressBarVis = false;
            StepButtonIsEnabled = true;
            this.StepButtonContent = RetryStr;
            ContentString = StringTranslator.GetString("DownloadFailedString");
        }

        /// <summary>
        /// Marshals to the UI thread to set the bar as a percentage; for example, 250000 of 1000000
        /// bytes gives 250000 * 100 / 1000000 = 25.
        /// </summary>
        private void DownloadProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() => { progressBar.Value = (double)e.BytesReceived * 100 / e.TotalBytesToReceive; })); 
        }

        /// <summary>
        /// The bar is hidden and the button re-enabled either way. An error or a cancellation, such
        /// as one from TryCancel, leads to Retry; success leads to Next.
        /// </summary>
        private void DownloadCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ProgressBarVis = false;
            this.StepButtonIsEnabled = true;
            if (e.Error != null || e.Cancelled)
            {
                this.StepButtonContent = RetryStr;
                ContentString = StringTranslator.GetString("DownloadFailedString");
            }
            else
            {
                this.StepButtonContent = NextStr;
                ContentString = StringTranslator.GetString("DownloadSuccessString");
            }
        }
        /// <summary>
        /// Stops a running download before closing the window.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            UpdateManager.Instance.TryCancel();
            this.Close();
        }

        /// <summary>
        /// The Cancel button always closes. Otherwise the step button's current label picks the
        /// action. Starting a download resets the bar to 0 and disables the button until a
        /// completion or failure handler re-enables it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            if (btn.Name == "CancelButton")
            {
                this.Close();
            }
            else if (this.StepButtonContent == OkStr)
            {
                this.Close();
            }
            else if (this.StepButtonContent == DownloadStr || this.StepButtonContent == RetryStr)
            {
                ContentString = DownloadingStr;
                this.StepButtonContent = DownloadingStr;
                ProgressBarVis = true;
                StepButtonIsEnabled = false;
                this.progressBar.Value = 0.0;
                UpdateManager.Instance.StartDownLoad();
            }
            else if (this.StepButtonContent == NextStr)
            {
                ContentString = StringTranslator.GetString("InstallTipString");
                this.StepButtonContent = InstallStr;
                // The Cancel button first appears at the install step, giving a way to leave
                // without installing.
                CancelButton.Visibility = Visibility.Visible;
            }
            else if (this.StepButtonContent == InstallStr)
            {
                UpdateManager.Instance.Install();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Each of these setters notifies only when the value actually changes.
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
        public string StepButtonContent
        {
            get { return _stepButtonContent; }
            set
            {
                if (_stepButtonContent != value)
                {
                    _stepButtonContent = value;
                    OnPropertyChanged("StepButtonContent");
                }
            }
        }
        public bool StepButtonIsEnabled
        {
            get { return _stepButtonIsEnabled; }
            set
            {
                if (_stepButtonIsEnabled != value)
                {
                    _stepButtonIsEnabled = value;
                    OnPropertyChanged("StepButtonIsEnabled");
                }
            }
        }

        /// <summary>
        /// Forces a layout pass once the window has loaded.
        /// </summary>
        private void CustomWindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }
    }
}
