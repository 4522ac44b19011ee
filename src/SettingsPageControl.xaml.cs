/*
 * Code-behind for the settings page, bound to a MainModel, that writes user edits straight into
 * the shared Settings.Instance. The project name is checked and committed when its text box loses
 * focus, and Enter moves focus onward so the box can be left from the keyboard. The folder button
 * flags the model to keep the page open while a modal folder picker runs, then stores a
 * normalized, writable path. The hotkey panel is shown or hidden through a notifying visibility
 * property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace MCLiveCapture
{
    /// <summary>
    /// SettingsPageControl.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsPageControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        private List<HotKeyItem> _hotKeyList = new List<HotKeyItem>();

        private Visibility _hotKeyVisibility = Visibility.Collapsed;

        public SettingsPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no local copy: reads and writes go to the Settings singleton, so every user of
        /// it shares one list.
        /// </summary>
        public List<HotKeyItem> HotKeyList
        {
            get { return Settings.Instance.HotKeyList; }
            set { Settings.Instance.HotKeyList = value; }
        }

        public Visibility HotKeyVisibility
        {
            get
            {
                return _hotKeyVisibility;
            }
            set
            {
                if (_hotKeyVisibility != value)
                {
                    _hotKeyVisibility = value;
                    OnPropertyChanged("HotKeyVisibility");
                }
            }
        }

        /**
         * 视频保存头标题
         */
        private void ProjectNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            MainModel mainModel = this.DataContext as MainModel;
            if (mainModel == null) return;
            // Only leading spaces are trimmed, both for the character check and for the stored
            // value; trailing spaces are kept.
            if (!FileUtil.IslegalFilePath(ProjectNameTextBox.Text.TrimStart(' ')))  //项目名包含非法字符
            {
                // Invalid input is not stored; Settings.RefreshProjectName is called instead, and
                // then the user is warned.
                Settings.Instance.RefreshProjectName();
                WarnWindow.ShowMessage(StringTranslator.GetString("SettingsPage_ProjectNameInvalid"), MainWindow.Instance);
            }
            else if (FileUtil.IsProjectNameLenthLegal(ProjectNameTextBox.Text, null))
            {
                
                // Reached only when the name passes both the character and the length checks; a
                // name that fails the length check is neither stored nor reset here.
                Settings.Instance.ProjectName = ProjectNameTextBox.Text.TrimStart(' ');
            }
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;

            if (e.Key == Key.Return)
                fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            // Handled is set for every key, not just Return, so key-up events from this box go no
            // further up the tree.
            e.Handled = true;
        }

        private void ProjectNameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return;
            else if (e.Key == Key.Return)
            {
                fe.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                // Only Return is marked handled, so other keys still reach the text box normally.
                e.Handled = true;
            }
        }

        private void OnFolderClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
            MainModel mainModel = this.DataContext as MainModel;
            if (button == null || mainModel == null) return;
            // Set before the dialog opens and cleared on every exit after it, whether the dialog
            // is cancelled, the folder lacks write rights or the path is stored.
            mainModel.IsSettingsPageStayOpen = true;
            
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            fbd.SelectedPath = Settings.Instance.VideoStorePath;

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = fbd.SelectedPath;

                //路径末尾补上\
                int index = path.LastIndexOf('\\');
                // Example: "D:\Videos" has its last backslash at 2 with length 9, so one is
                // appended; "D:\" already ends in one and is kept.
                if (index != path.Length - 1)
                {
                    path += "\\";
                }

                if (!FileUtil.HasWriteRight(path))
                {
                    FileUtil.ShowWarningMessage(path);
                    mainModel.IsSettingsPageStayOpen = false;
                    return;
                }

                // Only the button named "SaveToForder" stores the path, and only if its length
                // passes; otherwise the chosen folder is dropped without a message.
                if (button.Name == "SaveToForder" && FileUtil.IsVideoStorePathLenthLegal(path))
                    Settings.Instance.VideoStorePath = path;
            }
            mainModel.IsSettingsPageStayOpen = false;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            MainModel mainModel = this.DataContext as MainModel;
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null || mainModel == null) return;
            // Unchecking resets the save type to Video; checking changes nothing here.
            if (checkBox != null && checkBox.IsChecked == false)
            {
                Settings.Instance.ProjectSaveType = ProjectSaveType.Video;
            }
        }

        private void OnHotKeyClick(object sender, RoutedEventArgs e)
        {
            HotKeyVisibility = HotKeyVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }

}
