/*
 * Shows the license/about dialog: it fills a version label, loads a language-specific License.rtf
 * into a rich text box, and wires the embedded tab control's close, drag and help events to this
 * window. The language comes from a LanguageID string in the registry, which is mapped to a
 * culture folder name for the license file or to a short code for the help address. The window's
 * Topmost flag tracks the shared Settings instance from Loaded until the window closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Documents;

using MCLiveCapture.Controls;

using Microsoft.Win32;
using System.Reflection;

namespace MCLiveCapture
{
    public partial class EULADialog : CustomWindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Registry location read by each of the language methods below; they all look up the
        /// LanguageID value under this key.
        /// </summary>
        public static string LanguageRegKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\MultiCamCapture2.0";
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing is subscribed the event is null
        /// and the call does nothing.
        /// </summary>
        void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region Field

        /// <summary>
        /// Format template with a single {0} placeholder that Help_Click fills with the short code
        /// from GetHelpLanguage.
        /// </summary>
        private string HelpLink = "https://apps.vendor.example/redirect?_redirect=command&subfunction=pdf&function=user-guide&app=multicam-capture&version=v2&lang={0}";
        #endregion

        public EULADialog()
        {
            InitializeComponent();

            // The dialog follows IsStayOnTop changes on the shared Settings instance until it closes.
            Settings.Instance.PropertyChanged += OnSettingsPropertyChanged;
            // Unsubscribing on Closed stops the shared Settings instance from keeping a reference
            // to a closed dialog and calling RefreshTopMost on it.
            Closed += (s, e) => Settings.Instance.PropertyChanged -= OnSettingsPropertyChanged;
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsStayOnTop")
            {
                RefreshTopMost();
            }
        }

        /// <summary>
        /// Called once on Loaded and again on each IsStayOnTop change, so the window matches the
        /// setting throughout its lifetime.
        /// </summary>
        private void RefreshTopMost()
        {
            Topmost = Settings.Instance.IsStayOnTop;
        }

        #region handler
        private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheckWindow ucWnd = new UpdateCheckWindow();
            ucWnd.Owner = this;
            // The check is started before ShowDialog because ShowDialog blocks until the update
            // window closes.
            ucWnd.CheckUpdate();
            ucWnd.ShowDialog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(HelpLink))
            {
                // For example, a LanguageID of 1036 puts "fr" in place of {0}; a missing or
                // unrecognised ID gives "en".
                string userHelpLinkStr = string.Format(HelpLink, GetHelpLanguage());
                Process.Start(new ProcessStartInfo(userHelpLinkStr));
            }
        }

        /// <summary>
        /// Hooked to the tab control's DialogDragMove event; DragMove only works while the left
        /// mouse button is pressed.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Handlers are attached here rather than in the constructor, and the version label is
        /// filled before the license lookup so it is set even when no license file exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshTopMost();

            this.EULATabControl.CloseClick += new RoutedEventHandler(Close_Click);
            this.EULATabControl.DialogDragMove += new RoutedEventHandler(Grid_MouseLeftButtonDown);
            this.EULATabControl.HelpClick += new RoutedEventHandler(Help_Click);

            Assembly myAssembly = Assembly.GetExecutingAssembly();

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(myAssembly.Location);
            string bitLabel = " " + StringTranslator.GetString("Bit32String");
            if (Environment.Is64BitProcess)
            {
                bitLabel = " " + StringTranslator.GetString("Bit64String");
            }
            // Label text is the application name on the first line, then the file version followed
            // by the 32- or 64-bit string on the second.
            MLCVersionInfo.Content = $"{App.ApplicationsName}\r\n{myFileVersionInfo.FileVersion}{bitLabel}";

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string lang = GetLanguage();

            // The culture name becomes a subfolder of the application directory, e.g.
            // de-DE\License.rtf for LanguageID 1031, or en-US\License.rtf by default.
            string rtfName = baseDirectory + lang + @"\License.rtf";
            if (!File.Exists(rtfName))
            {
                // With no license file for the language, the content box stays empty; there is no
                // fallback to another language.
                return;
            }

            FileStream contractRTF= new FileStream(rtfName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            // The using block closes the file stream once the RTF has been read into the document.
            using (contractRTF)
            {
                // Clearing the context menu removes the right-click menu from the license text.
                EULAContent.ContextMenu = null;
                TextRange range = new TextRange(this.EULAContent.Document.ContentStart, this.EULAContent.Document.ContentEnd);
                // Loading into a range spanning the whole document replaces its entire content
                // with the parsed RTF.
                range.Load(contractRTF, DataFormats.Rtf);
            }
        }

        #endregion handler

        /// <summary>
        /// Maps the registered LanguageID to the short code used in the help address; IDs without a
        /// case fall back to "en".
        /// </summary>
        private string GetHelpLanguage()
        {
            string lang = "en";
            // Registry.GetValue returns null when the key is absent and the " " default when the
            // value is absent; both, like any non-string value such as a DWORD, leave the default
            // language.
            object lang_object = Registry.GetValue(LanguageRegKeyPath, "LanguageID", " ");
            if (lang_object != null && lang_object is string)
            {
                int langid;
                // The TryParse result is ignored: text that is not a number, such as the " "
                // default, leaves langid at 0 and reaches the default case.
                int.TryParse(lang_object.ToString(), out langid);
                switch (langid)
                {
                    case 1031:
                        lang = "de";
                        break;
                    case 1036:
                        lang = "fr";
                        break;
                    case 1040:
                        lang = "it";
                        break;
                    case 1041:
                        lang = "jp";
                        break;
                    case 1043:
                        lang = "nl";
                        break;
                    case 1028:
                        lang = "ct";
                        break;
                    case 2052:
                        lang = "cs";
                        break;
                    default:
                        lang = "en";
                        break;
                }
            }

            return lang;
        }

        /// <summary>
        /// Same registry lookup as GetHelpLanguage, mapping the ID to a three-letter code with
        /// "enu" as the default.
        /// </summary>
        private string GetThreeLetterLanguage()
        {
            string lang = "enu";
            object lang_object = Registry.GetValue(LanguageRegKeyPath, "LanguageID", " ");
            if (lang_object != null && lang_object is string)
            {
                int langid;
                int.TryParse(lang_object.ToString(), out langid);
                switch (langid)
                {
                    case 1028:
                        lang = "cht";
                        break;
                    case 1029:
                        lang = "cze";
                        break;
                    case 1030:
                        lang = "dan";
                        break;
                    case 1031:
                        lang = "deu";
                        break;
                    case 1034:
                        lang = "esp";
                        break;
                    case 1035:
                        lang = "fin";
                        break;
                    case 1036:
                        lang = "fra";
                        break;
                    case 1040:
                        lang = "ita";
                        break;
                    case 1041:
                        lang = "jpn";
                        break;
                    case 1043:
                        lang = "nld";
                        break;
                    case 1045:
                        lang = "pol";
                        break;
                    case 1049:
                        lang = "rus";
                        break;
                    case 1053:
                        lang = "swe";
                        break;
                    case 2052:
                        lang = "chs";
                        break;
                    default:
                        lang = "enu";
                        break;
                }
            }

            return lang;
        }

        /// <summary>
        /// Maps LanguageID to a culture name, e.g. 2052 gives zh-CN, that Window_Loaded uses as the
        /// license folder; unknown, missing or unparsable IDs give en-US.
        /// </summary>
        private string GetLanguage()
        {
            string lang = "en-US";
            object lang_object = Registry.GetValue(LanguageRegKeyPath, "LanguageID", " ");
            if (lang_object != null && lang_object is string)
            {
                int langid;
                int.TryParse(lang_object.ToString(), out langid);
                switch (langid)
                {
                    case 1028:
                        lang = "zh-TW";
                        break;
                    case 1029:
                        lang = "cs-CZ";
                        break;
                    case 1030:
                        lang = "da-DK";
                        break;
                    case 1031:
                        lang = "de-DE";
                        break;
                    case 1034:
                        lang = "es-ES";
                        break;
                    case 1035:
                        lang = "fi-FI";
                        break;
                    case 1036:
                        lang = "fr-FR";
                        break;
                    case 1040:
                        lang = "it-IT";
                        break;
                    case 1041:
                        lang = "ja-JP";
                        break;
                    case 1043:
                        lang = "nl-NL";
                        break;
                    case 1045:
                        lang = "pl-PL";
                        break;
                    case 1049:
                        lang = "ru-RU";
                        break;
                    case 1053:
                        lang = "sv-SE";
                        break;
                    case 2052:
                        lang = "zh-CN";
                        break;
                    default:
                        lang = "en-US";
                        break;
                }
            }

            return lang;
        }
    }
}
