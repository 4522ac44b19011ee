/*
 * Helpers for capture output folders: they find and create the default store folder under the
 * user's video folder, probe whether a folder can be written, show localized warning dialogs and
 * build timestamped work-folder paths. GetWorkForder builds the session path that the length
 * checks then measure against the classic Windows limits of 248 characters for a directory and 260
 * for a file path. Paths here are joined by plain string concatenation, so base folders are
 * expected to end with a backslash.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace MCLiveCapture
{
    public class FileUtil
    {
        /// <summary>
        /// Extra characters added to each file-path estimate before it is compared with
        /// MAX_FILEPATH_LEN.
        /// </summary>
        public static readonly int MAX_EXTERN_LEN = 5;
        public static readonly int MAX_DIRECTORYPATH_LEN = 248;
        public static readonly int MAX_FILEPATH_LEN = 260;

        #region 创建文件夹

        private static readonly int CSIDL_MYVIDEO = 14;

        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Builds a file-name stem from the current year, month, day, hour, minute and second,
        /// joined with no separators or zero padding. Each part reads the clock again.
        /// </summary>
        private static string GetCurrentTimeString()
        {
            string currentTimeString = "";
            currentTimeString += DateTime.Now.Year.ToString();
            currentTimeString += DateTime.Now.Month.ToString();
            currentTimeString += DateTime.Now.Day.ToString();
            currentTimeString += DateTime.Now.Hour.ToString();
            currentTimeString += DateTime.Now.Minute.ToString();
            currentTimeString += DateTime.Now.Second.ToString();
            return currentTimeString;
        }

        /// <summary>
        /// 如果不存在文件夹则创建
        /// </summary>
        public static void CreateFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// 创建默认文件夹，并返回路径
        /// </summary>
        /// <returns>创建的文件夹路径</returns>
        public static string GetDefaultStorePath()
        {
            string strDefaultStorePath = "";
            // The buffer is sized to the 260-character path limit. A backslash goes before the
            // subfolder name and another ends the path, so callers can append names directly.
            StringBuilder pString = new StringBuilder(MAX_FILEPATH_LEN);
            SHGetSpecialFolderPath(IntPtr.Zero, pString, CSIDL_MYVIDEO, false);
            strDefaultStorePath = pString.ToString() + "\\MultiCam Capture\\";

            CreateFolder(strDefaultStorePath);
            return strDefaultStorePath;
        }
        #endregion

        #region 提示\判断读写权限
        /// <summary>
        /// 弹窗提示摄像头已被占用
        /// </summary>
        public static void ShowWebcamOccupiedMessage()
        {
            WarnWindow.ShowMessage(StringTranslator.GetString("WebcamOccupiedWarnMsg"), MainWindow.Instance);
        }
        /// <summary>
        /// 弹窗提示超过接入数量限制
        /// </summary>
        public static void ShowStreamLimitMsg()
        {
            WarnWindow.ShowMessage(string.Format(StringTranslator.GetString("StreamLimitWarnMsg"), "\n"));
        }
        /// <summary>
        /// 弹窗提示：Nest只支持2路摄像头
        /// </summary>
        public static void ShowLiteLimitMsg()
        {
            WarnWindow.ShowUpgradeMessage(string.Format(StringTranslator.GetString("LiteLimitWarnMsg"), "\n"));
        }

        public static void ShowWarningMessage(string folder)
        {
            WarnWindow.ShowMessage(StringTranslator.GetString("donthavepermission1") + "\r\n" + folder + "\r\n" + StringTranslator.GetString("donthavepermission2"), MainWindow.Instance);
        }

        /// <summary>
        /// Probes write access by creating and then deleting a temporary file named from the
        /// current time, after creating the folder if needed. FileMode.CreateNew throws IOException
        /// if that name already exists, which also counts as no access. Only IO and permission
        /// exceptions become false; other exceptions reach the caller.
        /// </summary>
        public static bool HasWriteRight(string folder)
        {
            try
            {
                CreateFolder(folder);
                // The folder must end with a separator, because the file name is appended
                // directly.
                string testFile = folder + GetCurrentTimeString() + ".tmp";
                FileStream fs = new FileStream(testFile, FileMode.CreateNew);

                if (fs != null && File.Exists(testFile))
                {
                    fs.Close();
                    File.Delete(testFile);
                    return true;
                }
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// 判断文件路径是否满足要求
        /// </summary>
        public static bool IslegalFilePath(string filePath)
        {
            // Path.GetInvalidFileNameChars includes the directory separators, so this accepts a
            // single file or folder name, not a full path.
            return filePath != null && filePath != string.Empty && filePath.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Builds the path base, project, timestamp for a new session without creating it; only the
        /// base folder is created, and only when bCreate is true. For base D:\Video\ and project P,
        /// the result is D:\Video\P\yyyy-MM-dd HH.mm.ss\. If that folder exists, the loop tries the
        /// same name with (2), then (3), until the name is free.
        /// </summary>
        public static string GetWorkForder(string basePath = null, bool bCreate = true, string projectName = null)
        {
            string filePath = basePath == null ? Settings.Instance.VideoStorePath : basePath;
            if (bCreate)
            {
                FileUtil.CreateFolder(filePath);
            }

            string directoryName = projectName == null ? Settings.Instance.ProjectName : projectName;
            filePath = filePath + directoryName + @"\" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
            string workForder = filePath;

            int i = 2;
            while (System.IO.Directory.Exists(workForder))
            {
                workForder = filePath + " (" + i++ + @")\";
            }
            if (!workForder.EndsWith(@"\"))
            {
                workForder += @"\";
            }
            return workForder;
        }

        public static bool IsVideoStorePathLenthLegal(string path)
        {
            return IsProjectNameLenthLegal(Settings.Instance.ProjectName, path);
        }

        /// <summary>
        /// First checks the work-folder path against the 248-character directory limit. Then it
        /// adds the longest of the project name and all enumerated camera display names, plus
        /// MAX_EXTERN_LEN, and requires a total below 260. A 200-character folder with a
        /// 54-character longest name gives 259 and passes; 55 gives 260 and fails. Because bCreate
        /// is true, the check also creates the base folder.
        /// </summary>
        public static bool IsProjectNameLenthLegal(string name, string basePath = null)
        {
            string totalPath = GetWorkForder(basePath, true, name);
            // 添加最长设备名信息
            if (totalPath.Length > MAX_DIRECTORYPATH_LEN)
            {
                return false;
            }

            string maxLengthDeviceName = name;
            foreach (Camera device in Camera.Enum())
            {
                if (device.DisplayName.Length > maxLengthDeviceName.Length)
                {
                    maxLengthDeviceName = device.DisplayName;
                }
            }

            totalPath += maxLengthDeviceName;

            return totalPath.Length + MAX_EXTERN_LEN < MAX_FILEPATH_LEN;
        }

        public static bool IsSourceNameLenthLegal(string name)
        {
            // Uses the store path and project name from Settings. With bCreate defaulting to true,
            // this also creates the store folder.
            string totalPath = GetWorkForder();
            totalPath += name;

            return totalPath.Length + MAX_EXTERN_LEN < MAX_FILEPATH_LEN;
        }
    }
}
