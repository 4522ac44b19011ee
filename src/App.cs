/*
 * Runs the WPF application for the capture tool. At startup it stops if another copy is already
 * running, reads the first command-line argument into the shared Settings singleton and picks the
 * UI language from the registry. It then loads resources and settings, asks for a capture
 * resolution when none is saved, shows the main window and checks for product updates. The app
 * shuts down once the main window becomes invisible. On exit it stops capture and writes one line
 * to standard output for the program that launched it.
 */
using System;
using System.Text;
using System.Windows;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Interop;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Used by GetProcessCount to bring the already running copy's main window forward.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// The new value is a 32-bit int, so the parent handle is cast to int before it is passed
        /// in.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);
        
        /// <summary>
        /// The steps run in a fixed order. The duplicate check and argument parsing come before
        /// _isInit is set. Registry-based culture is chosen before any window loads resources. The
        /// window must be shown before its native handle is used for the subprocess owner.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            PerformanceTestLog logger = new PerformanceTestLog("MCC Lite");
            logger.StartWatch();

            logger.OutputLog("App Start");

            /// == Check again because pinnacle start mutiple process with diff args ==
            if (GetProcessCount(ProcessName) > 1)
            {
                // Shutdown does not end this method, so the return stops the rest of startup.
                // Because _isInit is still false, OnExit will skip stopping capture.
                App.Current.Shutdown();
                return;
            }

            DealArgs(e.Args);

            // From here on, OnExit treats capture as started and stops recording and running
            // devices.
            _isInit = true;

            /// == Initialize Language === 

            InitCulture();

            /// == Load Resource ==  
            var resource = new ResourceDictionary();
            // Pack URI into the MultiCamCapture assembly. Merging it into the application
            // resources makes these keys visible to every window.
            resource.Source = new Uri("pack://application:,,,/MultiCamCapture;Component/ResourceDictionary/Resources.xaml", UriKind.Absolute);
            App.Current.Resources.MergedDictionaries.Add(resource);

            /// == Initialize Settings ==
            Settings.Instance.Initialize();

            PurchaseItem.InitializeIPP();
            
            // Subscribed before Show, so hiding or closing the main window at any later point ends
            // the process.
            GetMainWindow().IsVisibleChanged += OnWindowIsVisibleChanged;
            GetMainWindow().DataContext = MainModel.Instance;

            // Profile() runs after the main window exists, so its dialog does not become the app's main window.
            Profile();

            /// == Load Stickers ==
            logger.StartWatch();
            Controls.EffectWindow.InitStichers();
            GetMainWindow().Show();

            // Runs only after the window is shown.
            MainModel.Instance.Init();
            logger.OutputLog("\tSmallWindow Window Shown, use time:{0}ms", logger.ElapsedTime);

            if (Settings.Instance.IsEnableShortcutKeys)
            {
                Settings.Instance.RegisterHotKey();
            }

            if (Settings.Instance.StartType == StartType.SubProcess)
            {
                // Index -8 is GWL_HWNDPARENT, so this sets the owner of the main window to the
                // handle passed after -subprocess. The owned window then stays above that window
                // and is minimized with it. The handle only exists here because the window was
                // already shown above. If no valid number followed -subprocess, _parent stays
                // zero and the window ends up with no owner.
                SetWindowLong(new HandleRef(GetMainWindow(), new WindowInteropHelper(GetMainWindow()).Handle), -8, (int)_parent);
            }

            logger.OutputLog("All Window Shown, use total time:{0}ms", logger.TotalElapsedTime);

            // Runs last, so the update dialog can be owned by an already visible main window.
            AutoCheckProductUpdate();
        }

        /// <summary>
        /// Every access goes through the MainWindow singleton, so the handler, owner and
        /// DataContext all refer to the same window.
        /// </summary>
        private Window GetMainWindow()
        {
            return MCLiveCapture.MainWindow.Instance;
        }

        /// <summary>
        /// Guards the capture shutdown in OnExit against exits that happen before startup finished.
        /// </summary>
        private bool _isInit = false;
        /// <summary>
        /// Owner handle taken from the argument after -subprocess. It stays zero when that argument
        /// is missing or not numeric.
        /// </summary>
        private IntPtr _parent = IntPtr.Zero;

        /// <summary>
        /// Passed to GetProcessCount. The count includes the current process.
        /// </summary>
        public static string ProcessName = "MultiCamCapture";
        /// <summary>
        /// Read by IsWin10TP for the Windows version string.
        /// </summary>
        public static string OSVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// Holds LanguageID, which may be stored as a DWORD or as a numeric string.
        /// </summary>
        public static string ApplicationRegKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\MultiCamCapture2.0";
        /// <summary>
        /// Holds CustomizeUI, a two-letter code that overrides LanguageID.
        /// </summary>
        public static string VSPRegKeyPath = @"HKEY_CURRENT_USER\SOFTWARE\Valvoza Systems\Cyrofen VideoStudio Pro\25.0";
        public static string VSP2022RegIPMKeyPath = @"HKEY_CURRENT_USER\Software\Cyrofen\IPM\VS2022";

        public static string ApplicationsName = "MultiCam Capture 2.0 Lite";
        public static string UpdateProductLink = "http://cdn.vendor.example/release/MCCLite/2/update.xml";

        /// <summary>
        /// Only the first argument selects a mode, and it must match exactly, including case. An
        /// unknown argument, or no arguments at all, leaves StartType and OutPutFormat as they are.
        /// Only -subprocess reads a second argument.
        /// </summary>
        private void DealArgs(string[] args)
        {
            if (args == null || args.Count() == 0)
            {
                return;
            }

            if (args[0] == "-subprocess")
            {
                Settings.Instance.StartType = StartType.SubProcess;
                if (args.Count() > 1)
                {
                    int parent = 0;
                    // The handle must be written as a decimal number. For example, "-subprocess
                    // 132456" gives owner handle 132456.
                    if (int.TryParse(args[1], out parent))
                    {
                        _parent = new IntPtr(parent);
                    }
                }
            }
            else if(args[0] == "-pinnacle")
            {
                Settings.Instance.StartType = StartType.Pinnacle;
            }
            else if (args[0] == "-pinnacle_unicode")
            {
                Settings.Instance.StartType = StartType.Pinnacle;
                Settings.Instance.OutPutFormat = OutPutFormat.Unicode;
            }
            else if (args[0] == "-videostudio_unicode")
            {
                Settings.Instance.StartType = StartType.Videostudio;
                Settings.Instance.OutPutFormat = OutPutFormat.Unicode;
            }
            else if (args[0] == "-debug")
            {
                Settings.Instance.StartType = StartType.DebugType;
            }
            else if (args[0] == "-super_mode")
            {
                Settings.Instance.StartType = StartType.SuperMode;
            }
        }

        private void InitCulture()
        {
            // The precedence runs from English (1033), to LanguageID, to CustomizeUI. For example,
            // LanguageID 1031 with CustomizeUI "FR" gives 1036. Registry.GetValue returns null for
            // a missing key and the given default for a missing value. The default "" fails to
            // parse, so English stays, and " " matches no code.
            int languageCode = 1033;  //default English
            object languageIDValue = Microsoft.Win32.Registry.GetValue(ApplicationRegKeyPath, "LanguageID", "");
            object customizeUIValue = Microsoft.Win32.Registry.GetValue(VSPRegKeyPath, "CustomizeUI", " ");

            if (languageIDValue != null && languageIDValue is int)
            {
                languageCode = (int)languageIDValue;
            }

            // A string LanguageID counts only when it is a number; any other text keeps English.
            int parsedCode;
            if (languageIDValue is string && int.TryParse(languageIDValue as string, out parsedCode))
            {
                languageCode = parsedCode;
            }

        	string lanStr;
            // A non-string CustomizeUI, or a code not listed below, keeps whatever LanguageID
            // produced.
            if (customizeUIValue != null && (lanStr = customizeUIValue as string)!=null)
            {
                if (lanStr == "EN")
                {
                    languageCode = 1033; /*English*/
                }
                else if (lanStr == "CT")
                {
                    languageCode = 1028; /*Chinese Tradition*/ 
                }
                else if (lanStr == "DE")
                {
                    languageCode = 1031;  /*Germany*/
                }
                else if (lanStr == "FR")  
                {
                    languageCode = 1036; /*French*/
                }
                else if (lanStr == "IT")
                {
                    languageCode = 1040; /*Italian*/
                }
                else if (lanStr == "JP")
                {
                    languageCode = 1041; /*Japanese*/
                }
                else if (lanStr == "NL")
                {
                    languageCode = 1043; /*Dutch*/
                }
                else if (lanStr == "CS")
                {
                    languageCode = 2052; /*Simp Chinese*/
                }
            }

            // Only the UI culture of the startup thread is set. Formatting culture is left
            // unchanged.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(languageCode);
        }

        private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding counts the same as closing, because either one makes IsVisible false.
            if (!GetMainWindow().IsVisible)
            {
                this.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_isInit)
            {
                // Recording is stopped before the running capture sessions.
                CaptureManager.StopAllRecord();
                CaptureManager.StopAllRunning();
            }

            // write the path for plugin
            if (Settings.Instance.StartType == StartType.Videostudio)
            {
                if (Settings.Instance.OutPutFormat == OutPutFormat.Unicode)
                {
                    Console.OutputEncoding = Encoding.Unicode;
                }

                Console.WriteLine("eof");
            }
            else
            {
                if (Settings.Instance.LastRecordFolder != string.Empty && Settings.Instance.LastRecordFolder != null)
                {
                    if (Settings.Instance.OutPutFormat == OutPutFormat.Unicode)
                    {
                        Console.OutputEncoding = Encoding.Unicode;
                    }
                    Console.WriteLine(Settings.Instance.LastRecordFolder);
                }
            }

            PurchaseItem.UninitializeIPP();

            base.OnExit(e);
        }

        private bool IsWin10TP()
        {
            // Returns true only when CurrentVersion is exactly "6.4". A missing value gives the
            // default 0, which is "0" as a string, so the result is false.
            object currentVersion = Microsoft.Win32.Registry.GetValue(OSVersionKey, "CurrentVersion", 0);
            return "6.4".Equals(currentVersion.ToString());
        }

        /// <summary>
        /// Returns how many processes share the name, the current one included, so a result above 1
        /// means another copy is running. The first other copy's window is restored with
        /// SW_SHOWNORMAL. On version 6.4 it is minimized first.
        /// </summary>
        private int GetProcessCount(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            // The running copy is brought forward, never this process (it has no window yet).
            int currentId = Process.GetCurrentProcess().Id;
            Process other = processes.FirstOrDefault(p => p.Id != currentId);
            if (other != null)
            {
                IntPtr handle = other.MainWindowHandle;
                
                if (IsWin10TP())
                {
                    ShowWindow(handle, 6); //SW_MINIMIZE  
                }

                ShowWindow(handle, 1); //SW_SHOWNORMAL  
            }
            return processes.Length;
        }

        /// <summary>
        /// If a resolution is already saved, nothing is shown. Otherwise a modal dialog asks for
        /// width and height, and the answer is saved so later launches skip the dialog.
        /// </summary>
        private void Profile()
        {
            int width = 0;
            int height = 0;

            bool getValue = ConfigureUtils.GetProfile(ref width, ref height);
            if (!getValue)
            {
                ProfileDialog profileDlg = new ProfileDialog();
                profileDlg.ShowDialog();
                profileDlg.GetResolution(ref width, ref height);

                ConfigureUtils.SetProfile(width, height);
            }
        }

        /// <summary>
        /// A check is due on the first run, when no time is stored, or when the last check is more
        /// than five days old. For example, a check six days ago is due, and one four days ago is
        /// not. The stored time is updated before the check runs, whatever its result.
        /// </summary>
        private void AutoCheckProductUpdate()
        {
            DateTime dtNow = DateTime.Now;

            DateTime lastChecktimeValue = dtNow;
            bool isCheckDue = false;

            //Get the latest check date       
            if (!ConfigureUtils.GetLastCheckTime(ref lastChecktimeValue))
            {
                ConfigureUtils.SetLastCheckTime(dtNow);
                isCheckDue = true;
            }
            else
            {
                if (dtNow.AddDays(-5) > lastChecktimeValue)
                {
                    //Update the latest check time
                    ConfigureUtils.SetLastCheckTime(dtNow);
                    isCheckDue = true;
                }
            }

            if (isCheckDue)
            {
                UpdateCheckWindow updateWindow = new UpdateCheckWindow();
                updateWindow.Owner = GetMainWindow();

                // The dialog appears only when CheckUpdate reports true. Otherwise the window is
                // never shown.
                if (updateWindow.CheckUpdate())
                {
                    updateWindow.ShowDialog();
                }
            }
        }
    }
}
