namespace MCLiveCapture
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// The multi-camera project file: the recorded files, the recording's length and the
    /// MultiCamEditing XML, written as one XML file at the given path.
    /// </summary>
    internal class Document
    {
        private string _path = string.Empty;

        private XmlDocument _project = null;

        public Document(string path)
        {
            this._path = path;
        }

        /// <summary>
        /// doc's root is the MultiCamEditing XML; only the list's total time is used.
        /// </summary>
        public void Init(XmlDocument doc, List<string> fileList, RecordSelectedInfoList list)
        {
            this._project = new XmlDocument();
            this._project.AppendChild(this._project.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = this._project.CreateElement("Project");
            root.SetAttribute("Duration", list.GetTotalTime().ToString());
            XmlElement mediaNode = this._project.CreateElement("Media");
            foreach (var file in fileList)
            {
                XmlElement fileNode = this._project.CreateElement("File");
                fileNode.SetAttribute("Path", file);
                mediaNode.AppendChild(fileNode);
            }
            root.AppendChild(mediaNode);
            root.AppendChild(this._project.ImportNode(doc.DocumentElement, true));
            this._project.AppendChild(root);
        }

        /// <summary>
        /// Call after Init; false when the file cannot be written.
        /// </summary>
        public bool Save()
        {
            try
            {
                this._project.Save(this._path);
                return true;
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
    }
}
