/*
 * Runs one recording across every source marked for recording. Record_Click collects those
 * sources, starts them all on one shared start tick, and from then on logs each change of the
 * selected source against a recording clock that leaves out paused time. Pause_Click pauses or
 * resumes every source and adds up the paused ticks. Stop_Click or StopCameraRecord gathers each
 * source's file path. At the full stop, unless only video is kept, the file paths and the
 * selection log become a project file. The button states allow Pause and Stop only after Record,
 * and Record only after Stop.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// The record window: records every source turned on for recording at once, pauses, resumes
    /// and stops them, and keeps which source was selected meanwhile for the multi-camera project.
    /// </summary>
    public partial class SmallWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of Instance; every later read returns this same window.
        /// </summary>
        private static SmallWindow _instance = null;

        private bool _isRecord = false;
        private bool _isPause = false;
        private bool _isMinimizeWhileRecording = false;

        private string _recordFolder = string.Empty;
        /// <summary>
        /// Holds only the sources still recording; a source stopped on its own leaves this list,
        /// but its file stays in _recordFiles.
        /// </summary>
        private List<Camera> _recordCameras = new List<Camera>();
        private List<string> _recordFiles = new List<string>();
        /// <summary>
        /// Logs which source was selected at which recording time; it is rebuilt at each Record and
        /// finished at Stop.
        /// </summary>
        private RecordSelectedInfoList _selectedInfoList = new RecordSelectedInfoList();

        // Ticks of MainWindow.GetTimerTickCount: the start, the current pause's start, the paused time so far.
        private ulong _startTime = 0;
        private ulong _pauseTime = 0;
        private ulong _pausedDuration = 0;

        public SmallWindow()
        {
            InitializeComponent();
        }

        public static SmallWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SmallWindow();
                }
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The setter is private, so only the click handlers change it. A change refreshes the
        /// buttons before listeners are told.
        /// </summary>
        public bool IsRecord
        {
            get
            {
                return _isRecord;
            }
            private set
            {
                if (_isRecord != value)
                {
                    _isRecord = value;
                    RefreshButtons();
                    OnPropertyChanged("IsRecord");
                }
            }
        }

        public bool IsPause
        {
            get
            {
                return _isPause;
            }
            private set
            {
                if (_isPause != value)
                {
                    _isPause = value;
                    RefreshButtons();
                    OnPropertyChanged("IsPause");
                }
            }
        }

        /// <summary>
        /// The main window is minimized while recording and restored at stop.
        /// </summary>
        public bool IsMinimizeWhileRecording
        {
            get
            {
                return _isMinimizeWhileRecording;
            }
            set
            {
                if (_isMinimizeWhileRecording != value)
                {
                    _isMinimizeWhileRecording = value;
                    OnPropertyChanged("IsMinimizeWhileRecording");
                }
            }
        }

        /// <summary>
        /// Its file still belongs to the recording; does nothing for a source that is not recording.
        /// </summary>
        public void StopCameraRecord(string id)
        {
            // The first recording source with this ID; an unknown ID, or one already stopped,
            // gives null.
            Camera camera = _recordCameras.Find(c => c.ID == id);
            if (camera != null)
            {
                StopCamera(camera, MainWindow.GetTimerTickCount());
                // The source is removed so that Pause_Click and Stop_Click skip it from now on.
                _recordCameras.Remove(camera);
            }
        }

        /// <summary>
        /// Shared by stopping one source and stopping all of them. Each stopped source adds its
        /// path to the file list and the selection log.
        /// </summary>
        private void StopCamera(Camera camera, ulong time)
        {
            // The path is read before the stop, while the engine still reports this recording.
            string filePath = camera.FilePath;
            _recordFiles.Add(filePath);
            _selectedInfoList.SetFilePath(camera.ID, filePath);
            camera.StopRecord(time);
        }

        /// <summary>
        /// Ticks since the start without the pauses; stands still while paused.
        /// </summary>
        private ulong GetRecordTime(ulong tick)
        {
            // Example: start 1000, paused from 3000 to 4000, so _pausedDuration is 1000; at tick
            // 6000 this gives 6000 - 1000 - 1000 = 4000. While paused at 3000 with nothing paused
            // before, any tick gives 3000 - 1000 - 0 = 2000.
            ulong end = IsPause ? _pauseTime : tick;
            return end - _startTime - _pausedDuration;
        }

        private void OnSelectedCameraChanged(Camera newSelectedCamera)
        {
            // A switch passes through null (the old camera is deselected first).
            if (newSelectedCamera != null)
            {
                // Uses recording time, so a source picked during a pause is logged at the point
                // where the pause began.
                _selectedInfoList.Select(newSelectedCamera.ID, GetRecordTime(MainWindow.GetTimerTickCount()));
            }
        }

        /// <summary>
        /// The checkbox is locked while recording, so the minimize setting read at Stop is the one
        /// that was read at Record.
        /// </summary>
        private void RefreshButtons()
        {
            RecordButton.IsEnabled = !IsRecord;
            PauseButton.IsEnabled = IsRecord;
            StopButton.IsEnabled = IsRecord;
            PauseButton.Content = IsPause ? "Resume" : "Pause";
            MinimizeCheckBox.IsEnabled = !IsRecord;
        }

        private void Record_Click(object sender, RoutedEventArgs e)
        {
            // Ends quietly here; any message to the user comes from these checks.
            if (!Camera.CanRecord() || !FileUtil.IsVideoStorePathLenthLegal(Settings.Instance.VideoStorePath))
            {
                return;
            }
            string folder = FileUtil.GetWorkForder();
            // Also creates the folder.
            if (!FileUtil.HasWriteRight(folder))
            {
                FileUtil.ShowWarningMessage(folder);
                return;
            }

            // The selection starts on a source that records.
            if (Camera.SelectedCamera == null || !Camera.SelectedCamera.RecordEnable)
            {
                Camera.SelectFirstCanRecordCamera();
            }

            _recordFolder = folder;
            Settings.Instance.LastRecordFolder = folder;
            CaptureManager.SetRecordFolder(folder);
            // New lists, not cleared ones, for each recording; all sources marked for recording
            // are taken at this moment.
            _recordCameras = new List<Camera>();
            foreach (Camera camera in Camera.Enum())
            {
                if (camera.RecordEnable)
                {
                    _recordCameras.Add(camera);
                }
            }
            _recordFiles = new List<string>();
            _selectedInfoList = new RecordSelectedInfoList();
            // _pauseTime needs no reset, because it is read only while IsPause is true.
            _pausedDuration = 0;

            // One start tick for every source keeps their files in step.
            _startTime = MainWindow.GetTimerTickCount();
            foreach (Camera camera in _recordCameras)
            {
                // Every source gets the same start tick, so recording time 0 means the same moment
                // in every file.
                camera.StartRecordAsync(_startTime);
            }
            // The first entry of the log is the current source at time 0. The handler is attached
            // after this line, so it starts with the second selection.
            _selectedInfoList.Select(Camera.SelectedCamera.ID, 0);
            // Detached again in Stop_Click. Record is disabled while recording, so the handler is
            // never attached twice.
            Camera.SelectedCameraChanged += OnSelectedCameraChanged;
            IsRecord = true;

            if (IsMinimizeWhileRecording)
            {
                // In WPF, an owned window is minimized with its owner, so the owner is dropped to
                // keep this window on screen.
                Owner = null;
                MainWindow.Instance.WindowState = WindowState.Minimized;
            }
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            ulong time = MainWindow.GetTimerTickCount();
            if (IsPause)
            {
                foreach (Camera camera in _recordCameras)
                {
                    camera.ResumeRecordAsync(time);
                }
                // The pause's length is added before IsPause turns false, since GetRecordTime
                // reads IsPause.
                _pausedDuration += time - _pauseTime;
                IsPause = false;
            }
            else
            {
                foreach (Camera camera in _recordCameras)
                {
                    // All sources are paused with one tick, just as they were started.
                    camera.PauseRecord(time, true);
                }
                _pauseTime = time;
                IsPause = true;
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            ulong time = MainWindow.GetTimerTickCount();
            Camera.SelectedCameraChanged -= OnSelectedCameraChanged;
            // Runs while IsPause may still be true, so a stop during a pause ends the log at the
            // pause's start.
            _selectedInfoList.End(GetRecordTime(time));
            foreach (Camera camera in _recordCameras)
            {
                StopCamera(camera, time);
            }
            // Sources stopped earlier through StopCameraRecord are no longer in this list; their
            // files were added when they stopped.
            _recordCameras.Clear();
            // IsPause is cleared first, so the Pause button reads "Pause" again before Record is
            // enabled.
            IsPause = false;
            IsRecord = false;

            if (Settings.Instance.ProjectSaveType != ProjectSaveType.Video)
            {
                // Built from every file gathered by StopCamera and from the selection log.
                PinnacleProjectHelper.CreatePinncaleProject(_recordFiles, _recordFolder + Settings.Instance.ProjectName + ".xml", _selectedInfoList);
            }

            if (IsMinimizeWhileRecording)
            {
                MainWindow.Instance.WindowState = WindowState.Normal;
                // The main window is restored before it owns this window again, which undoes the
                // minimize done at Record.
                Owner = MainWindow.Instance;
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Nothing shows the record window again, so closing it ends the program as the main window does.
            Application.Current.Shutdown();
        }
    }
}
