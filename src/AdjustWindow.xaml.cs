using System;
using System.Windows;
using System.Windows.Threading;
using Capture;

namespace MCLiveCapture
{
    /// <summary>
    /// Measures the selected source's video latency: for about a second it compares its latest frame's
    /// time with its latest audio sample's time and shows the mean.
    /// </summary>
    public partial class AdjustWindow : Window
    {
        private const int SampleCount = 10;

        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private Camera _camera;
        private int _ticks;
        private long _latencySum;
        private int _latencyCount;

        public AdjustWindow()
        {
            InitializeComponent();
            OcrLatency = -1;
            _timer.Interval = TimeSpan.FromMilliseconds(100);
            _timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Video lag behind the audio in ms (0 when none); negative when nothing was measured.
        /// </summary>
        public int OcrLatency { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _camera = Camera.SelectedCamera;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_camera != null)
            {
                FrameData frame = CaptureManager.GetFrameData(_camera.ID, _camera.Hwnd);
                AudioLevel level = CaptureManager.GetAudioLevel(_camera.AudioID, 0);
                if (frame != null)
                {
                    // A time of 0 means the engine has no audio sample for the source.
                    if (level.time != 0)
                    {
                        _latencySum += (long)level.time - (long)frame.timestamp;
                        _latencyCount++;
                    }
                    frame.Release();
                }
            }

            if (++_ticks < SampleCount)
            {
                return;
            }
            _timer.Stop();
            if (_latencyCount > 0)
            {
                OcrLatency = (int)Math.Max(0, _latencySum / _latencyCount);
                StatusText.Text = string.Format("Video latency: {0} ms", OcrLatency);
            }
            else
            {
                StatusText.Text = "No latency could be measured for the selected source.";
            }
            OkButton.IsEnabled = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _timer.Stop();
        }
    }
}
