/*
 * Builds a project file in two stages: a MultiCamSDKDocument made from the file list and record
 * selections writes into a fresh XmlDocument. Only if that succeeds is a Document for the target
 * path initialized from that XML and saved.
 */
using System.Collections.Generic;
using System.Xml;

namespace MCLiveCapture
{
    internal class PinnacleProjectHelper
    {
        private List<string> _fileList;
        private string _path;

        public static bool CreatePinncaleProject(List<string> fileList, string path, RecordSelectedInfoList recordSelectedInfoList)
        {
            MultiCamSDKDocument multiCamSDKDocument = new MultiCamSDKDocument(fileList, recordSelectedInfoList);
            XmlDocument xmlDocument = new XmlDocument();
            // When the first stage fails, false is returned and no Document for the path is
            // created.
            if (!multiCamSDKDocument.Save(ref xmlDocument))
            {
                return false;
            }

            Document document = new Document(path);
            document.Init(xmlDocument, fileList, recordSelectedInfoList);

            return document.Save();
        }

        private PinnacleProjectHelper(List<string> fileList, string path)
        {
            _fileList = fileList;
            _path = path;
        }
    }
}
