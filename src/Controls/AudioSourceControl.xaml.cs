/*
 * Drives a stereo level meter and an audio-source selector for the Camera held in DataContext. On
 * load and whenever DataContext changes, Refresh builds the selectable source list (enumerated
 * audio devices plus a default entry, or one built-in entry for DV camcorders), publishes it with
 * the index matching the camera's current source, and rebuilds the bars in both meter panels.
 * While loaded, every rendering frame polls the capture manager for a newer level, decays the
 * previous one when none arrives, and lights a share of bars proportional to the level above the
 * floor. Setting AudioSelectIndex switches the camera's audio source and then raises
 * AudioSourceChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Capture;

namespace MCLiveCapture.Controls
{
    public partial class AudioSourceControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Lets bindings on AudioItems and AudioSelectIndex pick up new values; does nothing when
        /// no one has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Raised by ChangeAudioSource once it gets past its null, no-Camera and same-name checks,
        /// even if no enumerated device matched the requested name.
        /// </summary>
        public event OnAudioSourceChangedDelegate AudioSourceChanged;
        public delegate void OnAudioSourceChangedDelegate();


        public event PropertyChangedEventHandler PropertyChanged;

        

        /// <summary>
        /// Slot width per bar: each rectangle is one pixel narrower, and every bar after the first
        /// gets a 2-pixel left margin.
        /// </summary>
        private static readonly int RECT_WIDTH = 3;
        private static readonly int AUDIO_COUNT = 34;
        private System.Windows.Media.SolidColorBrush DefaultColor = 
            new SolidColorBrush(Color.FromArgb(255, 0x66, 0x73, 0x91));
        private System.Windows.Media.SolidColorBrush LightColor =
            new SolidColorBrush(Color.FromArgb(255, 0x7, 0xaa, 0xff));

        /// <summary>
        /// Last level shown; its time is passed to GetAudioLevel as the point a newer sample must
        /// exceed, and its values seed the decay when no newer sample arrives.
        /// </summary>
        private AudioLevel _preLevel = new AudioLevel();
        /// <summary>
        /// Counts frames toward the 20-frame clear; it is reset only when that clear fires.
        /// </summary>
        private int silence = 0;
        /// <summary>
        /// Level floor: levels from -sensibility up to 0 span the meter, and anything below the
        /// floor is not drawn.
        /// </summary>
        private int sensibility = 55;

        /// <summary>
        /// Refresh writes this field directly so that publishing the camera's current selection
        /// does not go through the setter and call ChangeAudioSource.
        /// </summary>
        private int _audioSelectIndex = 0;
        private List<AudioItem> _audioItems = new List<AudioItem>();

        public AudioSourceControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Per-frame polling; removed again on Unloaded so the static Rendering event stops
            // driving a detached control.
            CompositionTarget.Rendering += levelTimer_Tick;

            Refresh();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= levelTimer_Tick;
        }

        private void levelTimer_Tick(object sender, EventArgs e)
        {
            var dev = DataContext as Camera;
            if (dev == null)
                return;

            AudioLevel level = CaptureManager.GetAudioLevel(dev.AudioID, _preLevel.time);

            if (level.time > _preLevel.time)
            {
                _preLevel = level;
            }
            else
            {
                // No newer sample, so the previous level falls 10 per frame down to the floor,
                // e.g. -30 becomes -40, and -50 stops at -55; the old time is kept so the next
                // poll still asks for data after it.
                level.left = Math.Max(-sensibility, _preLevel.left - 10);
                level.right = Math.Max(-sensibility, _preLevel.right - 10);
                level.time = _preLevel.time;

                _preLevel = level;
            }

            // Below the floor the left meter is not redrawn and keeps its last pattern.
            if (level.left >= -sensibility)
            {
                double value = level.left + sensibility;

                RefreshAudioLevel(AudioLeftLevel, value);
            }

            // For devices whose ID contains "Cyrofen", 20 frames with the right level below the
            // floor clear both meters.
            if (level.right >= -sensibility)
            {
                double value = level.right + sensibility;
                RefreshAudioLevel(AudioRightLevel, value);
            }
            else if (dev.ID.Contains("Cyrofen") && ++silence >= 20)
            {
                silence = 0;
                RefreshAudioLevel(AudioLeftLevel, 0);
                RefreshAudioLevel(AudioRightLevel, 0);
            }
        }

        private void RefreshAudioLevel(StackPanel panel, double level)
        {
            int count = panel.Children.Count;
            // Example: left level -20 gives value 35, and with 34 bars litCount is (int)(35 / 55 *
            // 34) = 21, so bars 0 to 20 light up.
            int litCount = (int)(level / sensibility * count);
            for (int j = 0; j < count; j++)
            {
                // Stops at the first child that is missing or is not a Rectangle, leaving the
                // remaining bars untouched.
                if (j >= panel.Children.Count)
                {
                    return;
                }

                var rect = panel.Children[j] as Rectangle;
                if (rect == null)
                {
                    return;
                }

                if (j < litCount)
                {
                    rect.Fill = LightColor;
                }
                else
                {
                    rect.Fill = DefaultColor;
                }
            }
        }

        private Rectangle GenerateAudioRect(int index)
        {
            Rectangle r = new Rectangle();
            r.Width = RECT_WIDTH - 1;
            // Both panels take their bar height from the left panel, which is why InitAudioLevel
            // forces a layout pass before creating bars.
            r.Height = AudioLeftLevel.ActualHeight;
            r.Fill = DefaultColor;
            r.Margin = new Thickness(index == 0 ? 0 : 2, 0, 0, 0);

            return r;
        }

        public void InitAudioLevel(StackPanel panel)
        {
            panel.Children.Clear();
            // Runs layout after clearing so the ActualHeight read by GenerateAudioRect is current.
            panel.UpdateLayout();

            for (int j = 0; j < AUDIO_COUNT; j++)
            {
                Rectangle r = GenerateAudioRect(j);
                panel.Children.Add(r);
            }
        }

        private void Refresh()
        {
            int index = 0;
            var items = FillAudioSource(ref index);
            AudioItems = items;
            _audioSelectIndex = index;
            // Raised by hand because the field was set directly; the index is -1 when the camera's
            // source is not in the list.
            OnPropertyChanged("AudioSelectIndex");

            InitAudioLevel(AudioLeftLevel);
            InitAudioLevel(AudioRightLevel);
        }

        public AudioItem CreateAudioItem(string name, bool enableAudioIcon = true)
        {
            return new AudioItem(name, enableAudioIcon);
        }

        private List<AudioItem> FillAudioSource(ref int index)
        {
            var items = new List<AudioItem>();

            var dev = DataContext as Camera;
            if (dev == null)
                return items;

            if (!dev.IsDVCamcorder)
            {
                IList<DeviceInfo> devs = CaptureManager.EnumerateDeviced(DeviceType.Audio);
                foreach (var d in devs)
                {
                    items.Add(CreateAudioItem(d.Name));
                }

                // The default entry is always last and is shown without the audio icon.
                items.Add(CreateAudioItem(MainWindow.DEFAULTINFO.Name, false));
            }
            else // DV相机内置音频
            {
                // The camera's audio info is filled from BUILD_IN_AUDIOINFO before the lookup
                // below, so the lookup compares against that name.
                dev.AudioInfo.Copy(MainWindow.BUILD_IN_AUDIOINFO);
                items.Add(CreateAudioItem(MainWindow.BUILD_IN_AUDIO));
            }

            // FindIndex gives -1 when no entry carries the camera's current audio name.
            index = items.FindIndex(s => s.AudioItemName == dev.AudioInfo.Name);

            return items;
        }

        private void ChangeAudioSource(string AudioSourceName)
        {
            Camera dev = (DataContext as Camera);
            if (AudioSourceName == null || dev == null || AudioSourceName.Equals(dev.AudioInfo.Name))
                return;

            if (!AudioSourceName.Equals(MainWindow.DEFAULTINFO.Name))
            {
                // Works on a copy of the setup info so only AudioInfo differs from the camera's
                // current setup when it is reloaded.
                var cameraInfo = new CameraSetupInfo();
                cameraInfo.Copy(dev.SetupInfo);

                IList<DeviceInfo> devs = CaptureManager.EnumerateDeviced(DeviceType.Audio);
                foreach (var d in devs)
                {
                    if (AudioSourceName.Equals(d.Name))
                    {
                        cameraInfo.AudioInfo = d;

                        dev.Reload(cameraInfo, false);

                        break;
                    }
                }
            }
            else
            {
                // The default source is linked directly rather than through a reload.
                dev.LinkToAudio(MainWindow.DEFAULTINFO);
            }

            if (AudioSourceChanged != null)
                AudioSourceChanged();
        }

        public object AudioItems
        {
            get { return _audioItems; }
            set
            {
                // Only List<AudioItem> values are accepted; anything else is ignored, and the
                // change check compares references, not contents.
                if (value is List<AudioItem> && _audioItems != value)
                {
                    _audioItems = value as List<AudioItem>;
                    OnPropertyChanged("AudioItems");
                }
            }
        }

        public int AudioSelectIndex
        {
            get { return _audioSelectIndex; }
            set
            {
                if (_audioSelectIndex != value)
                {
                    _audioSelectIndex = value;
                    OnPropertyChanged("AudioSelectIndex");

                    // An index outside the list, including -1, is stored and announced but changes
                    // no source.
                    if (_audioSelectIndex >= 0 && _audioSelectIndex < _audioItems.Count)
                    {
                        ChangeAudioSource(_audioItems[_audioSelectIndex].AudioItemName);
                    }
                }
            }
        }
    }
}
