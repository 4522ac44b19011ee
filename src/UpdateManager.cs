using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace MCLiveCapture
{
    public class UpdateManager
    {
        private static UpdateManager _instance;
        private string _currentVersion;
        private string _installFilePath;

        private UpdateInfo _info;

        public void AsynCheckUpdate(int nDelaySeconds)
        {
            Thread t = new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(nDelaySeconds * 1000);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateCheckWindow uw = new UpdateCheckWindow();
                            uw.Owner = (Window)MainWindow.Instance;
                            uw.titleLabel.Content = StringTranslator.GetString("MultiCamLiveCapture.Notifications");
                            if (uw.CheckUpdate())
                            {
                                uw.ShowDialog();
                            }
                        }));
                }));

            t.Start();
        }

        private bool _isDownLoad = false;
        private WebClient downloadClient = new WebClient();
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

            return IsLatestVersion ? false : !IsLatestVersion;
        }

        public void StartDownLoad()
        {
            Thread t = new Thread(new ThreadStart(Download));
            t.Start();
        }

        public void Install()
        {
            if (File.Exists(_installFilePath))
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

        public UpdateInfo UpdateInfo
        {
            get { return _info; }
        }

        public static UpdateManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UpdateManager();
                return _instance;
            }
        }
        public WebClient DownLoadClient
        {
            get
            {
                return downloadClient;
            }
        }
        public event RoutedEventHandler DownLoadExceptionThrowed;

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
                doc.XmlResolver = null;
                doc.LoadXml(data);

                XmlNodeList nodeList = doc.GetElementsByTagName("latestVersion");
                bool isCheckTLA = false;
                string currentTLA = string.Empty;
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

            return retValue;
        }
    }
}
