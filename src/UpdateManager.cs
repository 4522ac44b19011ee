/*
 * Checks for, downloads and launches application updates through one shared instance. CheckUpdate
 * reads the running assembly's file version and fetches the XML feed at App.UpdateProductLink. It
 * then picks the entry for this product, process bitness and optional registry TLA, and compares
 * four-part versions. StartDownLoad saves the entry's file to the temp folder through a shared
 * WebClient whose events the update window subscribes to. Install runs that file only if it exists
 * and WinVerifyTrust accepts its signature, so the calls must go CheckUpdate, then StartDownLoad,
 * then Install.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Xml;

namespace MCLiveCapture
{
    public class UpdateManager
    {
        private static UpdateManager _instance;
        /// <summary>
        /// _currentVersion and _info are set by CheckUpdate, _installFilePath by Download; later
        /// calls read them.
        /// </summary>
        private string _currentVersion;
        private string _installFilePath;

        private UpdateInfo _info;

        /// <summary>
        /// Waits on a background thread, then runs the check on the UI thread, because the window
        /// must be created there. The dialog is shown modally only when an update is available. For
        /// example, 5 gives a 5000 ms wait.
        /// </summary>
        public void AsynCheckUpdate(int nDelaySeconds)
        {
            Thread t = new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(nDelaySeconds * 1000);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateCheckWindow uw = new UpdateCheckWindow();
                            uw.Owner = MainWindow.Instance;
                            uw.titleLabel.Content = StringTranslator.GetString("MultiCamLiveCapture.Notifications");
                            if (uw.CheckUpdate())
                            {
                                uw.ShowDialog();
                            }
                        }));
                }));

            t.Start();
        }

        /// <summary>
        /// _isDownLoad keeps Download from starting a second time while it is still setting up.
        /// </summary>
        private bool _isDownLoad = false;
        private WebClient downloadClient = new WebClient();
        /// <summary>
        /// An empty Version, from a failed fetch or no matching feed entry, means no update;
        /// otherwise the result is the negation of IsLatestVersion. Clearing the installer path
        /// keeps Install from running a file left by an earlier download, since File.Exists fails
        /// on an empty path.
        /// </summary>
        public bool CheckUpdate()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            FileVersionInfo v = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
            _currentVersion = v.FileVersion;
            _installFilePath = string.Empty;

            string updateData = string.Empty;
            GetUpdateData(ref updateData);
            _info = ParseUpdateData(updateData);

            if (string.IsNullOrEmpty(_info.Version))
                return false;

            return !IsLatestVersion;
        }

        /// <summary>
        /// Download runs on its own thread; the transfer itself is asynchronous and reports through
        /// DownLoadClient's events.
        /// </summary>
        public void StartDownLoad()
        {
            Thread t = new Thread(new ThreadStart(Download));
            t.Start();
        }

        /// <summary>
        /// Does nothing unless the file from Download exists and carries a valid signature.
        /// UseShellExecute hands the file to the shell to launch. A Win32Exception from the launch
        /// is swallowed. Disposing the Process object leaves the started program running.
        /// </summary>
        public void Install()
        {
            if (File.Exists(_installFilePath) && IsSigned(_installFilePath))
            {
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = _installFilePath;
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {}
            }
        }

        /// <summary>
        /// Marshaled form of the native file description that WinVerifyTrust reads; the field order
        /// and Unicode path must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Marshaled WINTRUST_DATA; only the size, UI choice, union choice and file pointer are
        /// set, and every other field stays zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when the file carries a valid Authenticode signature; no UI is shown.
        /// </summary>
        private static bool IsSigned(string path)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO() { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
            // The file info is copied to unmanaged memory because WINTRUST_DATA refers to it by
            // pointer.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // dwUIChoice 2 is WTD_UI_NONE, dwUnionChoice 1 is WTD_CHOICE_FILE.
                WINTRUST_DATA data = new WINTRUST_DATA() { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                // A return of 0 means the signature verified; any other code counts as not signed.
                return WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the path string that StructureToPtr allocated, before the
                // block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

        public UpdateInfo UpdateInfo
        {
            get { return _info; }
        }

        /// <summary>
        /// Created on first access and then shared by the update window and every other caller.
        /// </summary>
        public static UpdateManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UpdateManager();
                return _instance;
            }
        }
        /// <summary>
        /// Exposed so the update window can subscribe to progress and completion.
        /// </summary>
        public WebClient DownLoadClient
        {
            get
            {
                return downloadClient;
            }
        }
        /// <summary>
        /// Raised from Download when starting the transfer throws a WebException.
        /// </summary>
        public event RoutedEventHandler DownLoadExceptionThrowed;

        /// <summary>
        /// Calls CancelAsync only while a transfer runs; the client then raises
        /// DownloadFileCompleted with Cancelled set.
        /// </summary>
        public void TryCancel()
        {
            if (downloadClient.IsBusy)
            {
                downloadClient.CancelAsync();
            }
        }

        private bool IsLatestVersion
        {
            get
            {
                string[] currentArray = _currentVersion.Split(new char[] { '.' });
                string[] latestArray = _info.Version.Split(new char[] { '.' });

                if (currentArray.Length != 4 || latestArray.Length != 4)
                {
                    return true;
                }

                for (int i = 0; i < 4; i++)
                {
                    int currentNumber = int.Parse(currentArray[i]);
                    int latestNumber = int.Parse(latestArray[i]);
                    if (currentNumber < latestNumber)
                    {
                        return false;
                    }
                    else if (currentNumber > latestNumber)
                    {
                        return true;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Saves to the temp folder under the URL's file name, deleting any earlier copy first; a
        /// URL ending in setup.exe becomes the temp path plus setup.exe. The flag is cleared once
        /// the start call returns, and completion is reported through DownloadFileCompleted.
        /// </summary>
        private void Download()
        {
            if (_isDownLoad)
                return;
            _isDownLoad = true;

            _installFilePath = Path.GetTempPath() + Path.GetFileName(_info.DownloadURL);
            if (File.Exists(_installFilePath))
            {
                File.Delete(_installFilePath);
            }

            try
            {
                Uri uri = new Uri(_info.DownloadURL);
                downloadClient.DownloadFileAsync(uri, _installFilePath);
            }
            catch(WebException)
            {
                if(DownLoadExceptionThrowed != null)DownLoadExceptionThrowed(this, new RoutedEventArgs());
            }
            _isDownLoad = false;
        }

        /// <summary>
        /// Reads the whole feed as text. On a WebException, data keeps the value passed in, which
        /// is empty from CheckUpdate, and false is returned.
        /// </summary>
        private bool GetUpdateData(ref string data)
        {
            bool retValue = false;
            try
            {
                WebClient wc = new WebClient();
                Uri uri = new Uri(App.UpdateProductLink);
                Stream stream = wc.OpenRead(uri);
                StreamReader sr = new StreamReader(stream);
                data = sr.ReadToEnd();
                sr.Close();
                retValue = true;
            }
            catch (WebException)
            {
            }

            return retValue;

        }

        /// <summary>
        /// Returns an empty UpdateInfo for empty input. Otherwise it takes the first latestVersion
        /// element whose Product equals App.ApplicationsName and whose ActiveTarget is x64 in a
        /// 64-bit process, else x86. Elements missing Product or ActiveTarget are skipped.
        /// </summary>
        private UpdateInfo ParseUpdateData(string data)
        {
            UpdateInfo retValue = new UpdateInfo();
            if (string.IsNullOrEmpty(data))
            {
                return retValue;
            }

            string activeTarget = "x86";
            if (Environment.Is64BitProcess)
            {
                activeTarget = "x64";
            }
                                                                   
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser fetches no external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(data);

                XmlNodeList nodeList = doc.GetElementsByTagName("latestVersion");
                bool isCheckTLA = false;
                string currentTLA = string.Empty;
                // GetValue yields null when the key is missing and the empty default when the
                // value is missing; both leave the TLA filter off, while a non-empty string
                // requires the element's TLA to match.
                object tlaValue = Registry.GetValue(App.ApplicationRegKeyPath, "TLA", "");
                if (tlaValue != null && tlaValue is string && (tlaValue as string) != string.Empty)
                {
                    currentTLA = tlaValue as string;
                    isCheckTLA = true;
                }
                foreach (XmlNode node in nodeList)
                {

                    if (node.Attributes["Product"] == null || node.Attributes["ActiveTarget"] == null)
                    {
                        continue;
                    }
                    if (App.ApplicationsName.Equals(node.Attributes["Product"].Value) && activeTarget.Equals(node.Attributes["ActiveTarget"].Value))
                    {
                        if(isCheckTLA && (!currentTLA.Equals(node.Attributes["TLA"].Value)))
                        {
                            continue;
                        }
                        retValue.Product = App.ApplicationsName;
                        retValue.ActiveTarget = activeTarget;
                        retValue.Version = node.Attributes["Version"].Value;
                        retValue.DownloadURL = node.Attributes["DownloadURL"].Value;
                        break;
                    }
                }

            }
            catch (Exception)
            { }

            // Any exception while parsing leaves the result as filled so far; an empty Version
            // then makes CheckUpdate report no update.
            return retValue;
        }
    }
}
