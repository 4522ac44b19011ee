namespace MCLiveCapture
{
    using System;
    using System.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// One clip on a timeline track: a stretch of a source track's file placed on the timeline.
    /// </summary>
    internal class MultiCamSDKTimelineClip
    {
        public string Type { get; set; }

        public ulong BeginTime { get; set; }

        /// <summary>
        /// Where the clip starts reading in its source file.
        /// </summary>
        public ulong MarkInTime { get; set; }

        public ulong Duration { get; set; }

        /// <summary>
        /// Name of the source track the clip reads from, e.g. Video_Track_1.
        /// </summary>
        public string SourceTrack { get; set; }

        public string SourcePath { get; set; }

        /// <summary>
        /// A clip without a source track or path is not stored and gives false.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            if (string.IsNullOrEmpty(this.SourceTrack) || string.IsNullOrEmpty(this.SourcePath))
            {
                return false;
            }
            XmlElement element = doc.CreateElement("Clip");
            element.SetAttribute("Type", this.Type);
            element.SetAttribute("BeginTime", this.BeginTime.ToString());
            element.SetAttribute("MarkInTime", this.MarkInTime.ToString());
            element.SetAttribute("Duration", this.Duration.ToString());
            element.SetAttribute("SourceTrack", this.SourceTrack);
            element.SetAttribute("SourcePath", this.SourcePath);
            parent.AppendChild(element);
            return true;
        }
    }

    /// <summary>
    /// A source track: the recorded file(s) one source contributes, each with its length.
    /// </summary>
    internal class MultiCamSDKSourceTrack
    {
        private string _trackName = string.Empty;

        private List<KeyValuePair<string, ulong>> _files = new List<KeyValuePair<string, ulong>>();

        public MultiCamSDKSourceTrack(string trackName)
        {
            this._trackName = trackName;
        }

        public void AddFile(string file, ulong totalTime)
        {
            this._files.Add(new KeyValuePair<string, ulong>(file, totalTime));
        }

        /// <summary>
        /// One File element per file; a track without files is not stored and gives false.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            if (this._files.Count == 0)
            {
                return false;
            }
            XmlElement element = doc.CreateElement("Track");
            element.SetAttribute("TrackName", this._trackName);
            foreach (var file in this._files)
            {
                XmlElement fileElement = doc.CreateElement("File");
                fileElement.SetAttribute("Path", file.Key);
                fileElement.SetAttribute("Duration", file.Value.ToString());
                element.AppendChild(fileElement);
            }
            parent.AppendChild(element);
            return true;
        }
    }

    /// <summary>
    /// The project's settings: the multi-view layout, i.e. how many sources the editor shows at
    /// once.
    /// </summary>
    internal class MultiCamSDKDocumentSettings
    {
        private static readonly int[] _layoutCounts = { 2, 4, 6 };

        /// <summary>
        /// count must be 2, 4 or 6; otherwise nothing is stored and it gives false.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent, int count)
        {
            if (Array.IndexOf(_layoutCounts, count) < 0)
            {
                return false;
            }
            XmlElement element = doc.CreateElement("Layout");
            element.SetAttribute("ViewCount", count.ToString());
            parent.AppendChild(element);
            return true;
        }
    }
}
