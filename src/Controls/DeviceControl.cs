/*
 * A base UserControl that connects the MCLiveCaptureDeviceInfo in its DataContext to the window
 * handle of an InlayGrid, and disconnects it when RecordEnable turns false. Loaded,
 * DataContextChanged and the info's PropertyChanged all lead to ConnectDevice or DisConnectDevice.
 * _lastInfo remembers the info last handled, so a replaced or unloaded one is disconnected and
 * unsubscribed. The control disables itself while the shared MainModel reports IsRecord. Inlay
 * returns null here, so connecting does nothing unless a subclass overrides it.
 */
using MCLiveCapture.ViewModels.DialogViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MCLiveCapture.Controls
{
    public class DeviceControl : UserControl
    {
        public DeviceControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += OnDataContextChanged;
            // Subscribed to the shared singleton until Unloaded, and again on each Loaded.
            MainModel.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRecord")
            {
                this.IsEnabled = !MainModel.Instance.IsRecord;
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MainModel.Instance.PropertyChanged -= Instance_PropertyChanged;
            ResetLastInfo(null);
        }

        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MCLiveCaptureDeviceInfo oldinfo)
            {
                oldinfo.PropertyChanged -= DeviceInfo_PropertyChanged;
                DisConnectDevice(oldinfo);
            }
            // Removing the handler before adding it keeps a single subscription when the same info
            // is handled again.
            if (DeviceInfo != null)
            {
                DeviceInfo.PropertyChanged -= DeviceInfo_PropertyChanged;
                DeviceInfo.PropertyChanged += DeviceInfo_PropertyChanged;
            }
            // ResetLastInfo tears down the previously remembered info only if it differs from the
            // current one.
            ResetLastInfo(DeviceInfo);
            ConnectDevice();
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding prevents a second subscription alongside the one made in the
            // constructor.
            MainModel.Instance.PropertyChanged -= Instance_PropertyChanged;
            MainModel.Instance.PropertyChanged += Instance_PropertyChanged;
            // A recording already under way locks the control from the start.
            this.IsEnabled = !MainModel.Instance.IsRecord;
            if (DeviceInfo != null)
            {
                DeviceInfo.PropertyChanged -= DeviceInfo_PropertyChanged;
                DeviceInfo.PropertyChanged += DeviceInfo_PropertyChanged;
            }
            ResetLastInfo(DeviceInfo);
            ConnectDevice();
        }

        protected virtual void DeviceInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to RecordEnable, such as one made by CameraEnable_Click, connects or
            // disconnects the current info immediately.
            if (e.PropertyName == nameof(DeviceInfo.RecordEnable))
            {
                if (DeviceInfo.RecordEnable)
                    ConnectDevice();
                else
                    DisConnectDevice();
            }
        }

        protected virtual void ConnectDevice()
        {
            ConnectDevice(DeviceInfo);
        }
        protected virtual void DisConnectDevice()
        {
            DisConnectDevice(DeviceInfo);
        }
        protected virtual void ConnectDevice(MCLiveCaptureDeviceInfo info)
        {
            // Inlay.ID is set only when an Inlay exists, the info allows recording, and Connect
            // reports success with the inlay's Hwnd.
            if (Inlay != null && info.RecordEnable && info.Device.Connect(Inlay.Hwnd))
            {
                Inlay.ID = info.ID;
            }
        }
        protected virtual void DisConnectDevice(MCLiveCaptureDeviceInfo info)
        {
            // The inlay's ID is cleared before the device is told to disconnect.
            Inlay.ID = string.Empty;
            info.Device.DisConnect();
        }

        protected virtual void CameraEnable_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is MCLiveCaptureDeviceInfo deviceInfo)
            {
                deviceInfo.RecordEnable = !deviceInfo.RecordEnable;
            }
        }

        /// <summary>
        /// Info most recently passed to ResetLastInfo. It becomes null after Unloaded.
        /// </summary>
        private MCLiveCaptureDeviceInfo _lastInfo = null;
        private void ResetLastInfo(MCLiveCaptureDeviceInfo info)
        {
            // Passing the same info again does nothing. A different one disconnects the old info
            // and removes its handler first.
            if (_lastInfo != info)
            {
                if (_lastInfo != null)
                {
                    DisConnectDevice(_lastInfo);
                    _lastInfo.PropertyChanged -= DeviceInfo_PropertyChanged;
                }
                _lastInfo = info;
            }
        }

        protected virtual InlayGrid Inlay { get { return null; } }
        /// <summary>
        /// Null whenever the DataContext is not an MCLiveCaptureDeviceInfo.
        /// </summary>
        protected virtual MCLiveCaptureDeviceInfo DeviceInfo { get { return this.DataContext as MCLiveCaptureDeviceInfo; } }
    }
}
