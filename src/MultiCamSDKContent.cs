/*
 * Builds an in-memory multi-camera editing project from recorded files and a clip selection, then
 * writes it into an XmlDocument. The constructor turns each file into a named source track and the
 * split selection into clips on one timeline track, linking each clip to its source track by file
 * path. Save then serializes settings, source tracks and timeline tracks under a single
 * MultiCamEditing root. Track and clip Store methods each return false on failure, and that result
 * is passed straight up so that Save also fails.
 */
namespace MCLiveCapture
{
    using System;
    using System.Xml;
    using System.Collections.Generic;

    /// <summary>
    /// Holds an ordered list of timeline clips under one track name and writes them out as a Track
    /// element.
    /// </summary>
    internal class MultiCamSDKTimelineTrack
    {
        private string _trackName = string.Empty;
        
        private List<MultiCamSDKTimelineClip> _sourceClipList = new List<MultiCamSDKTimelineClip>();
       
        public MultiCamSDKTimelineTrack(string trackName)
        {
            this._trackName = trackName;
        }

        /// <summary>
        /// Clips are written in the order they were added. If any clip fails, the Track element is
        /// never attached, so parent is left unchanged.
        /// </summary>
        public  bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement element = doc.CreateElement("Track");
            element.SetAttribute("TrackName", this._trackName);
            foreach (MultiCamSDKTimelineClip clip in this._sourceClipList)
            {
                if (!clip.Store(doc, ref element))
                {
                    return false;
                }
            }
            parent.AppendChild(element);
            return true;
        }
        public void AddClip(MultiCamSDKTimelineClip clip)
        {
            this._sourceClipList.Add(clip);
        }
    }

    internal class MultiCamSDKDocument
    {
        private MultiCamSDKDocumentSettings _settings = new MultiCamSDKDocumentSettings();

        private List<MultiCamSDKSourceTrack> _sourceTracks = new List<MultiCamSDKSourceTrack>();

        private List<MultiCamSDKTimelineTrack> _timelineTracks = new List<MultiCamSDKTimelineTrack>();

        /// <summary>
        /// Maps each file path to its source track name. Filled in the constructor and used to
        /// resolve clip paths on the timeline.
        /// </summary>
        private Dictionary<string, string> _sourceMap = new Dictionary<string, string>();

        /// <summary>
        /// Tracks are numbered from 1 in fileList order, so three files give Video_Track_1 to
        /// Video_Track_3, each spanning the selection's total time. Because Dictionary.Add throws
        /// on duplicate keys, a repeated path throws.
        /// </summary>
        public MultiCamSDKDocument(List<string> fileList, RecordSelectedInfoList selectList)
        {
            ulong totaltime = selectList.GetTotalTime();
            string trackNameBase = "Video_Track_";
            int trackIndex = 1;
            foreach (var file in fileList)
            {
                string trackName = trackNameBase + trackIndex++.ToString();
                var sourceTrack = new MultiCamSDKSourceTrack(trackName);
                sourceTrack.AddFile(file, totaltime);
                this._sourceTracks.Add(sourceTrack);
                this._sourceMap.Add(file, trackName);
            }
            AddTimelineTrack(selectList);
        }

        private void AddTimelineTrack(RecordSelectedInfoList selectList)
        {
            MultiCamSDKTimelineTrack timelineTrack = new MultiCamSDKTimelineTrack("MultiCam_Track");

            // A piece whose FilePath is null or was not among the constructor's files is silently
            // skipped. Mark-in equals the begin time.
            List<SelectedInfo> list = selectList.SplitClips();
            foreach (SelectedInfo item in list)
            {
                string strTrackName = "";
                if (this.GetSourceTrackNameByFilePath(item.FilePath, ref strTrackName))
                {
                    MultiCamSDKTimelineClip timelineClip = new MultiCamSDKTimelineClip();
                    timelineClip.Type = "Video";
                    timelineClip.BeginTime = item.BeginTime;
                    timelineClip.MarkInTime = item.BeginTime;
                    timelineClip.Duration = item.Duration;
                    timelineClip.SourceTrack = strTrackName;
                    timelineClip.SourcePath = item.FilePath;
                    timelineTrack.AddClip(timelineClip);
                }
            }
            this._timelineTracks.Add(timelineTrack);
        }

        private bool GetSourceTrackNameByFilePath(string path,ref string trackName)
        {
            if (path != null&&this._sourceMap.ContainsKey(path))
            {
                trackName = this._sourceMap[path];
                return true;
            }
            else
            {
               return false;
            }
        }

        /// <summary>
        /// Nothing reaches doc until every part has stored successfully. XmlDocument allows only
        /// one root element, so doc must not already have one.
        /// </summary>
        public bool Save(ref XmlDocument doc)
        {
            XmlElement multiCamNode = doc.CreateElement("MultiCamEditing");
            XmlElement sourceParentNode = doc.CreateElement("SourceStreams");
            XmlElement timeParentNode = doc.CreateElement("TimelineStreams");
            XmlElement settingNode = doc.CreateElement("Settings");
            foreach (var track in this._sourceTracks)
            {
                if (!track.Store(doc, ref sourceParentNode))
                {
                    return false;
                }
            }
            foreach (var track in this._timelineTracks)
            {
                if (!track.Store(doc, ref timeParentNode))
                {
                    return false;
                }
            }

            // Rounds the source count up to a layout size: 1 or 2 tracks give 2, 3 or 4 give 4,
            // and 5 or more give 6. Zero tracks also give 2.
            int count = _sourceTracks.Count <= 2 ? 2 : _sourceTracks.Count <= 4 ? 4 : 6;
            if (!this._settings.Store(doc, ref settingNode,count))
            {
                return false;
            }


            multiCamNode.AppendChild(settingNode);
            multiCamNode.AppendChild(sourceParentNode);
            multiCamNode.AppendChild(timeParentNode);

            doc.AppendChild(multiCamNode);
            return true;
        }
      
    }
}
