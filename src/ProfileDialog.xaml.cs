/*
 * Runs an encoder benchmark inside a dialog and uses its result to pick a default capture
 * resolution and performance level. On load, the dialog adds one radio button per row of the
 * resolution table. It then starts a background thread that records hardware encoder support and
 * profiles a 1920x1080 sample with each supported encoder. The best frame rate is mapped to a
 * resolution and level, and the result is pushed back to the UI through the dispatcher, which also
 * enables OK. Callers read the width and height through GetResolution; the user may still change
 * them by clicking a button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using MCLiveCapture.Controls;

namespace MCLiveCapture
{
    public partial class ProfileDialog : CustomWindowBase
    {
        /// <summary>
        /// Values 0 to 2 match the row indices of Resolution and the order of buttons in
        /// ResolutionPanel; None (-1) means profiling gave no result.
        /// </summary>
        public enum ResolutionType
        {
            None = -1,
            __1920x1080,
            __1280x720,
            __800x448
        }
        /// <summary>
        /// Each row is {width, height}, and the row order must stay in step with ResolutionType and
        /// with the level formula in Resolution_Click.
        /// </summary>
        private int[,] Resolution = new int[3, 2] {
            {1920, 1080},
            {1280, 720},
            {800, 448}
        };

        /// <summary>
        /// These 800x448 defaults remain if the sample file is missing.
        /// </summary>
        private int _width = 800;
        private int _height = 448;
        public ProfileDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolution.Length counts all six cells, so halving it gives the row count, 3.
            // TabIndex stores the row index for Resolution_Click to look up.
            for (int index = 0; index < Resolution.Length / 2; index++)
            {
                RadioButton button = new RadioButton();
                button.Style = FindResource("Skin02_RadioButton_Style") as Style;
                button.Margin = new Thickness(0, 0, 10, 0);
                button.Content = string.Format("{0}x{1}", Resolution[index, 0], Resolution[index, 1]);
                button.TabIndex = index;
                button.Click += Resolution_Click;
                ResolutionPanel.Children.Add(button);
            }

            // Profiling sleeps and polls, so it runs on its own thread and reaches the UI only
            // through Dispatcher.
            Thread profileThread = new Thread(new ThreadStart(Profile));
            profileThread.Start();
        }

        private void Profile()
        {
            Capture.CaptureManager captureManager = Capture.CaptureManager.Instance;
            // If this sample is absent, type stays None and level stays Low, and the dialog
            // reports failure.
            string samplePath = ConfigureUtils.SettingsFolderPath + "\\1920x1080.nv12";
            ResolutionType type = ResolutionType.None;
            // Hardware status is stored before profiling because CreateProfilers reads it back
            // through GetHardWareStatus.
            ConfigureUtils.SetHardWareStatus(ProfileWrapper.IsIntelHwSupported(), ProfileWrapper.IsCudaSupported(1920, 1080), ProfileWrapper.IsAMFSupported());
            Capture.PerformanceLevel level = Capture.PerformanceLevel.Low;

            if (File.Exists(samplePath))
            {
                int fps = Profile(samplePath, 1920, 1080, 1, 19);
                // Thresholds: above 180 fps gives 1920x1080; otherwise fps * 1.8 above 180, i.e.
                // fps above 100, gives 1280x720. For example, 120 fps gives 216 and so 1280x720,
                // while 90 fps gives 162 and so 800x448.
                if (fps > 180)
                {
                    type = ResolutionType.__1920x1080;
                    _width = 1920;
                    _height = 1080;
                    level = Capture.PerformanceLevel.High;
                }
                else if (fps * 1.8 > 180)
                {
                    type = ResolutionType.__1280x720;
                    _width = 1280;
                    _height = 720;
                    level = Capture.PerformanceLevel.Medium;
                }
                else
                {
                    type = ResolutionType.__800x448;
                    _width = 800;
                    _height = 448;
                    level = Capture.PerformanceLevel.Low;
                }
            }

            // The level is stored even when no sample existed; in that case it is Low.
            ConfigureUtils.SetPerformanceLevel((int)level);

            Dispatcher.Invoke(new Action(() =>
            {
                if (type == ResolutionType.None)
                {
                    Status.Text = StringTranslator.GetString("Profiling.State.Failed");
                    // Falls back to 800x448 so the button index below is valid; None would give
                    // index -1.
                    type = ResolutionType.__800x448;
                }
                else
                {
                    Status.Text = StringTranslator.GetString("Profiling.State.Complete");
                }

                // At 1920x1080 the whole warning grid is hidden, 1280x720 shows only the second
                // string, and 800x448 shows both strings and the image.
                if (type == ResolutionType.__1920x1080)
                {
                    WarnGrid.Visibility = Visibility.Collapsed;
                }
                else if (type == ResolutionType.__1280x720)
                {
                    WarningString2.Visibility = Visibility.Visible;
                }
                else if (type == ResolutionType.__800x448)
                {
                    WarningString1.Visibility = Visibility.Visible;
                    WarningImage.Visibility = Visibility.Visible;
                    WarningString2.Visibility = Visibility.Visible;
                }

                ProfileProgress.Value = 100;
                // Uses the enum value as a child index. This works because Window_Loaded adds the
                // buttons in table order before the thread starts. Setting IsChecked does not
                // raise Click, so the size chosen above is kept.
                RadioButton selected = ResolutionPanel.Children[Convert.ToInt32(type)] as RadioButton;
                selected.IsChecked = true;
                ResolutionPanel.Visibility = Visibility.Visible;
                DoingDescribe.Visibility = Visibility.Collapsed;
                ProfileProgress.Visibility = Visibility.Collapsed;
                OK.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Creates one profiler per encoder reported as supported, falling back to the Intel
        /// encoder so the list is never empty. The caller owns the returned ids and must destroy
        /// them.
        /// </summary>
        private List<long> CreateProfilers(string path, int width, int height, int duplicate)
        {
            bool intelSupported = false;
            bool cudaSupported = false;
            bool amfSupported = false;
            ConfigureUtils.GetHardWareStatus(ref intelSupported, ref cudaSupported, ref amfSupported);

            List<long> profilerIds = new List<long>();
            if (intelSupported)
            {
                profilerIds.Add(ProfileWrapper.CreateProfiler(path, width, height, MainModel.IntelEncoder, duplicate));
            }
            if (cudaSupported)
            {
                profilerIds.Add(ProfileWrapper.CreateProfiler(path, width, height, MainModel.CudaEncoder, duplicate));
            }
            if (amfSupported)
            {
                profilerIds.Add(ProfileWrapper.CreateProfiler(path, width, height, MainModel.AMFEncoder, duplicate));
            }
            if (profilerIds.Count == 0)
            {
                profilerIds.Add(ProfileWrapper.CreateProfiler(path, width, height, MainModel.IntelEncoder, duplicate));
            }
            return profilerIds;
        }

        /// <summary>
        /// Runs each profiler in turn, polling every 100 ms until it reports stopped, and returns
        /// the highest final fps. On an exception it shows the message and returns the best fps so
        /// far, which is 0 if the first profiler fails.
        /// </summary>
        private int Profile(string path, int width, int height, int hardware, int duplicate)
        {
            int maxFps = 0;
            List<long> profilerIds = new List<long>();
            int i = 0;
            try
            {
                profilerIds = CreateProfilers(path, width, height, duplicate);
                for (; i < profilerIds.Count; i++)
                {
                    // Passes 1 for the async parameter; the loop below then polls GetInfo until
                    // stopped becomes nonzero.
                    ProfileWrapper.RunProfiler(profilerIds[i], 1);
                    int progress = 0;
                    int fps = 0;
                    int stopped = 0;
                    do
                    {
                        ProfileWrapper.GetInfo(profilerIds[i], ref progress, ref fps, ref stopped);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Overall progress spreads evenly across profilers: with two profilers
                            // and the second at 50, (1*100+50)/2 = 75. Invoke is synchronous, so
                            // the captured i and progress are still current.
                            ProfileProgress.Value = (i * 100 + progress) / profilerIds.Count;
                        }));
                        Thread.Sleep(100);
                    } while (stopped == 0);

                    // Only the fps read after the profiler stops counts toward the maximum.
                    maxFps = Math.Max(maxFps, fps);
                    ProfileWrapper.DestroyProfiler(profilerIds[i]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The failing profiler and those after it were not destroyed in the loop.
                for (; i < profilerIds.Count; i++)
                    ProfileWrapper.DestroyProfiler(profilerIds[i]);
            }
            return maxFps;
        }

        public void GetResolution(ref int width, ref int height)
        {
            width = _width;
            height = _height;
        }

        /// <summary>
        /// Sets the size from the button's row and the level as rows - index - 1, so index 0 gives
        /// 2, 1 gives 1, and 2 gives 0.
        /// </summary>
        private void Resolution_Click(object sender, RoutedEventArgs e)
        {
            RadioButton button = sender as RadioButton;
            int index = button.TabIndex;
            if (index < Resolution.Length / 2)
            {
                _width = Resolution[index, 0];
                _height = Resolution[index, 1];
                ConfigureUtils.SetPerformanceLevel(Resolution.Length / 2 - index - 1);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
