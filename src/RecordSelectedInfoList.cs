using System.Collections.Generic;

namespace MCLiveCapture
{
    /// <summary>
    /// One stretch of a recording during which one source stayed selected: the source's file, where
    /// the stretch begins in the recording and how long it lasts (in recording ticks).
    /// </summary>
    internal class SelectedInfo
    {
        public SelectedInfo(string filePath, ulong beginTime, ulong duration)
        {
            FilePath = filePath;
            BeginTime = beginTime;
            Duration = duration;
        }

        /// <summary>
        /// The recorded file of the selected source; null when its file is not known.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Start of the stretch, counted from the start of the recording.
        /// </summary>
        public ulong BeginTime { get; private set; }

        public ulong Duration { get; private set; }
    }

    /// <summary>
    /// The sequence of sources selected during one recording. Times are recording time: ticks since
    /// the recording started, pauses left out, so they are positions in the recorded files.
    /// </summary>
    internal class RecordSelectedInfoList
    {
        private List<KeyValuePair<string, ulong>> _selections = new List<KeyValuePair<string, ulong>>();
        private Dictionary<string, string> _filePaths = new Dictionary<string, string>();
        private ulong _totalTime = 0;

        public void Select(string id, ulong time)
        {
            _selections.Add(new KeyValuePair<string, ulong>(id, time));
        }

        public void SetFilePath(string id, string filePath)
        {
            _filePaths[id] = filePath;
        }

        public void End(ulong time)
        {
            _totalTime = time;
        }

        public ulong GetTotalTime()
        {
            return _totalTime;
        }

        /// <summary>
        /// Repeated selections of a source are merged; stretches of no length (e.g. while paused) are left out.
        /// </summary>
        public List<SelectedInfo> SplitClips()
        {
            List<SelectedInfo> clips = new List<SelectedInfo>();
            int i = 0;
            while (i < _selections.Count)
            {
                string id = _selections[i].Key;
                ulong begin = _selections[i].Value;
                int next = i + 1;
                while (next < _selections.Count && _selections[next].Key == id)
                {
                    next++;
                }
                // A stretch runs to the next switch to another source, or to the end.
                ulong end = next < _selections.Count ? _selections[next].Value : _totalTime;
                if (end > _totalTime)
                {
                    end = _totalTime;
                }
                if (end > begin)
                {
                    string filePath = null;
                    _filePaths.TryGetValue(id, out filePath);
                    clips.Add(new SelectedInfo(filePath, begin, end - begin));
                }
                i = next;
            }
            return clips;
        }
    }
}
