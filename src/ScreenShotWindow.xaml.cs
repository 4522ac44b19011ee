/*
 * Shows one overlay window over a monitor that draws the capture region of the
 * ScreenShotSettingItem in DataContext and lets the user resize, move or redraw it. Regions are
 * kept in monitor logical coordinates, and ResetSizeByLogicRect maps them onto MainBorder in
 * window units. A handle drag begins in SetStartDrag. Each mouse move is then routed by _curType
 * to one Handle*Move method, which updates only _dragRect, and this_MouseUp commits it to
 * item.Rect. Custom selection starts when the item raises a CustomSelect change. It ends on mask
 * mouse-up, which commits the drawn area, or on the Escape hotkey, which shows the full monitor
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Capture;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Threading;
using Rectangle = System.Windows.Shapes.Rectangle;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Windows.Forms;

namespace MCLiveCapture
{
    /// <summary>
    /// ScreenShotWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenShotWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The one overlay allowed at a time. ShowWindow will not open another while this is set,
        /// and ShutDown and this_Unloaded clear it.
        /// </summary>
        private static ScreenShotWindow _instance = null;
        /// <summary>
        /// True from a handle mouse-down until this_MouseUp; this_MouseMove ignores all movement
        /// while it is false.
        /// </summary>
        bool _isDraging = false;
        /// <summary>
        /// Says which part of the region is being dragged. The matching handle's mouse-down handler
        /// sets it, and this_MouseMove reads it to pick a Handle*Move method.
        /// </summary>
        private DragType _curType = DragType.None;
        /// <summary>
        /// During a handle drag this holds the screen cursor point from
        /// MonitorManager.GetCursorPoint. During custom selection it holds the logical point, from
        /// VisualToLogicalPoint, where the mask was pressed.
        /// </summary>
        Point _startPoint = new Point();
        /// <summary>
        /// Working region in logical coordinates, including the monitor origin. It changes while
        /// dragging or selecting and is written to item.Rect only on mouse-up.
        /// </summary>
        Rect _dragRect = new Rect();
        #region WinAPI

        internal struct Win32Point
        {
            public int X;
            public int Y;
        };

        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        public static extern uint RegisterHotKey(IntPtr hWnd, uint id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, uint id);

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; nothing happens when no handler is
        /// attached.
        /// </summary>
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        //选中自定义区域
        bool _isSelectMode = false;    //选中区域状态
        bool _isSelectArea = false;     //选中过程中

        /// <summary>
        /// Created in ResetPlace for the current monitor. It converts drag rectangles to
        /// monitor-relative form and mouse positions to logical points, so those paths need
        /// ResetPlace to have run with an item first.
        /// </summary>
        MonitorManager _monitorManager = null;
        public ScreenShotWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据显示器参数初始化窗口
        /// </summary>
        private void ResetPlace()
        {
            // Positions the window over the screen found through MonitorSymbolName. Screen.Bounds
            // is in device pixels, so each value is divided by the horizontal DPI scale; a
            // 2560x1440 screen at scale 1.25 gives a 2048x1152 window. Both axes use the X scale.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            float dpiX = Convert.ToSingle(VisualTreeHelper.GetDpi(this).DpiScaleX);
            Rect logicRec = MonitorManager.GetMonitorLogicRec(item.MonitorName);
            _monitorManager =  new MonitorManager(item.MonitorName);
            List<Screen> screens = Screen.AllScreens.ToList();
            int index = MonitorManager.GetMonitorIndex(item.MonitorSymbolName);
            // _monitorRec and the window bounds change only when the index names an existing
            // screen; _monitorManager is replaced either way.
            if (index >=0 && screens!=null && index < screens.Count)
            {
                Screen screen = screens[index];
                Left = screen.Bounds.Left/dpiX;
                Top = screen.Bounds.Top/ dpiX;
                Width = screen.Bounds.Width/ dpiX;
                Height = screen.Bounds.Height/ dpiX;
                _monitorRec = logicRec;
            }
        }

        /// <summary>
        /// 根据区域更新位置
        /// </summary>
        /// <param name="rec"></param>
        private void ResetSizeByLogicRect(Rect rec)
        {
            
            // Places MainBorder for a region in logical coordinates: subtract the monitor origin,
            // multiply by the monitor ratio, then divide by the DPI scale. Example: rec.Left 1100,
            // monitor left 1000, ratio 1 and scale 1.5 give Canvas.Left 66.7.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            Rect monitorRect = MonitorManager.GetMonitorLogicRec(item.MonitorName);
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            double ratio = GetMonitorSizeX();
            double dpiX = dpi.DpiScaleX;
            MainBorder.SetValue(Canvas.LeftProperty, ((rec.Left- monitorRect.Left) * ratio)/dpiX);
            MainBorder.SetValue(Canvas.TopProperty, ((rec.Top- monitorRect.Top) * ratio)/dpiX);
            MainBorder.Width = ((rec.Width) *  ratio)/dpiX;
            MainBorder.Height = ((rec.Height) * ratio) / dpiX;

            // The size indicator gets the logical width and height truncated to int, not the
            // on-screen size.
            ratioSetter.SetWidthHeight((int)rec.Width, (int)rec.Height);
        }

        /// <summary>
        /// 获取显示器 X轴倍率
        /// </summary>
        /// <returns></returns>
        public double GetMonitorSizeX()
        {
            // Falls back to 1 without an item, so callers that multiply or divide by the result
            // leave their values unchanged.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item ==null)
            {
                return 1;
            }
            return MonitorManager.GetMonitorSizeX(item.MonitorName, item.MonitorSymbolName);
        }

        /// <summary>
        /// 获取当前显示器缩放
        /// </summary>
        /// <param name="monitorName"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        public void GetMonitorDPI(string monitorName, ref float dpiX, ref float dpiY, ref float scaleX, ref float scaleY)
        {
            // Looks for the monitor whose identifier equals monitorName. For the first match it
            // reports the DPI of a Graphics made on this window's handle, and the ratio of the
            // monitor's rectangle size to that Graphics' visible bounds. With no match, dpiX and
            // dpiY become 0 and scaleX and scaleY keep the values passed in.
            float fdX = 0;
            float fdY = 0;
            foreach (MonitorInfo monitor in CaptureManager.EnumerateMoniter())
            {
                // A Graphics is created and disposed for each monitor visited, though only the
                // matching one is read.
                using (Graphics graphics = Graphics.FromHwnd(new WindowInteropHelper(this).Handle))
                {
                    if (monitorName == monitor.mIdentifer)
                    {
                        fdX = Math.Max(fdX, graphics.DpiX);
                        fdY = Math.Max(fdY, graphics.DpiY);
                        scaleX = monitor.mRect.Width / graphics.VisibleClipBounds.Width;
                        scaleY = monitor.mRect.Height / graphics.VisibleClipBounds.Height;
                        break;
                    }
                }
            }
            dpiX = fdX;
            dpiY = fdY;
        }

        /// <summary>
        /// Drag target chosen on mouse-down: the four edge values and four corner values resize, C
        /// moves without resizing, and None means no drag is running.
        /// </summary>
        enum DragType
        {
            None,
            L,
            T,
            B,
            R,
            LT,
            RT,
            LB,
            RB,
            C
        };

        /// <summary>
        /// Opens the overlay for obj unless one is already open. DataContext is set before Show, so
        /// this_Loaded finds the item and subscribes to it.
        /// </summary>
        public static void ShowWindow(object obj)
        {
            if (_instance != null)
                return;
            _instance = new ScreenShotWindow();
            _instance.DataContext= obj;
            _instance.Show();
            // this_Unloaded clears this flag again.
            MainModel.Instance.IsShowScreenShootRect = true;
        }
        public static void ShutDown()
        {
            // Does nothing when no overlay is open.
            if (_instance == null)
            {
                return;
            }
            _instance.Close();
            _instance = null;
        }
        //设置新的逻辑区域位置
        private void SetDragRectByLogicRect(Rect rc)
        {
            // Both the working rect and the on-screen border follow the new region; item.Rect
            // stays as it was until mouse-up.
            _dragRect = rc;
            ResetSizeByLogicRect(rc);
        }

        //处理左上角的推拽
        private void HandleLeftTopMove(Point start, Point end)
        {
            // Cursor offsets are divided by the monitor ratio to get logical units. They are
            // applied to item.Rect, the region committed when the drag began, not to _dragRect, so
            // every move recomputes from the same base. Example: start X 500, end X 530 and ratio
            // 1.5 move the left edge by 20.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            double offSetX = (end.X - start.X);
            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            offSetY = offSetY / ratio;
            double left = item.Rect.Left+offSetX;
            double top = item.Rect.Top+offSetY;
            double right = item.Rect.Right;
            double bottom = item.Rect.Bottom;

            Rect rect = CreateRect(left, top, right, bottom);

            // The candidate is checked in monitor-relative form. If it is too small or leaves the
            // monitor, it is dropped and the last valid _dragRect stays on screen.
            if(!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }
        //处理右上角的推拽
        private void HandleRightTopMove(Point start, Point end)
        {
            // Same scheme as HandleLeftTopMove: the top and right edges move while left and bottom
            // stay fixed.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            offSetY = offSetY / ratio;
            double left = item.Rect.Left;
            double top = item.Rect.Top+offSetY;
            double right = item.Rect.Right + offSetX;
            double bottom = item.Rect.Bottom;

            Rect rect = CreateRect(left,top,right,bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }

        /// <summary>
        /// Returns a zero-size rect at the origin when the edges cross, because WPF's Rect
        /// constructor throws on a negative width or height. For example, dragging the left edge
        /// past the right one yields 0,0,0,0.
        /// </summary>
        private Rect CreateRect(double left,double top,double right,double bottom)
        {
            if (right - left < 0 || bottom - top < 0)
                return new Rect();
            return new Rect(left, top, right - left, bottom - top);
        }
        //处理左下角的推拽
        private void HandleLeftBottompMove(Point start, Point end)
        {
            // The left and bottom edges move while the top and right stay fixed.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            offSetY = offSetY / ratio;
            double left = item.Rect.Left + offSetX;
            double top = item.Rect.Top;
            double right = item.Rect.Right;
            double bottom = item.Rect.Bottom + offSetY;
            Rect rect = CreateRect(left, top, right, bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }

        //处理右下角的推拽
        private void HandleRightBottomMove(Point start, Point end)
        {
            // The right and bottom edges move while the left and top stay fixed.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            offSetY = offSetY / ratio;
            double left = item.Rect.Left;
            double top = item.Rect.Top;
            double right = item.Rect.Right + offSetX;
            double bottom = item.Rect.Bottom + offSetY;

            Rect rect = CreateRect(left, top, right, bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }

        //处理中心区域推拽
        private void HandleCenterMove(Point start, Point end)
        {
            // Shifts all four edges by the same offset, so the size is kept. AdjustMoveRect then
            // pulls the rect back inside the monitor instead of rejecting the move, so the region
            // slides along an edge when the cursor goes past it.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            offSetY = offSetY / ratio;
            double left = item.Rect.Left + offSetX;
            double top = item.Rect.Top + offSetY;
            double right = item.Rect.Right + offSetX;
            double bottom = item.Rect.Bottom + offSetY;

            Rect rect = CreateRect(left, top, right, bottom);
            rect = AdjustMoveRect(rect);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }
       
        private Rect AdjustMoveRect(Rect rc)
        {
            // Clamps the rect's center into the range of centers that keep a rect of _dragRect's
            // size inside the monitor. It then rebuilds the rect around the clamped center with
            // rc's own size.
            Rect rect = GetCenterPointMoveRect();
            Point center = new Point(rc.Left + rc.Width/2, rc.Top + rc.Height/2);
            if (center.X<rect.Left)
            {
                center.X = rect.Left;
            }
            if(center.X>rect.Right)
            {
                center.X = rect.Right;
            }
            if (center.Y<rect.Top)
            {
                center.Y = rect.Top;
            }
            if(center.Y>rect.Bottom)
            {
                center.Y = rect.Bottom;
            }

            return new Rect(center.X-rc.Width/2,center.Y-rc.Height/2,rc.Width,rc.Height);
        }

        private Rect GetCenterPointMoveRect()
        {
            // Example: a monitor at 0,0 sized 1920x1080 and a 200x100 region give centers from
            // 100,50 to 1820,1030. During a center drag _dragRect starts at item.Rect's size,
            // which equals the moved rect's size.
            Point min = new Point(_dragRect.Width/2.0+ _monitorRec.Left, _dragRect.Height/2.0 + _monitorRec.Top);
            Point max = new Point(_monitorRec.Width - _dragRect.Width/2.0 +_monitorRec.Left, _monitorRec.Height - _dragRect.Height/2.0+ _monitorRec.Top);

            return new Rect(min,max);
        }
        /// <summary>
        /// Logical bounds of the current monitor, set by ResetPlace. The validity checks use only
        /// its width and height, with the origin at zero, while GetCenterPointMoveRect also uses
        /// its offset.
        /// </summary>
        private Rect _monitorRec = new Rect();
        //处理右边推拽
        private void HandleRightMove(Point start, Point end)
        {
            // Only the horizontal offset is used: the right edge moves and the other three edges
            // stay.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            double left = item.Rect.Left;
            double top = item.Rect.Top;
            double right = item.Rect.Right+offSetX;
            double bottom = item.Rect.Bottom;
            
            Rect rect = CreateRect(left,top,right,bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }
        //处理左边推拽
        private void HandleLeftMove(Point start, Point end)
        {
            // Only the horizontal offset is used: the left edge moves and the right edge stays.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetX = (end.X - start.X);
            double ratio = GetMonitorSizeX();
            offSetX = offSetX / ratio;
            double left = item.Rect.Left + offSetX;
            double top = item.Rect.Top;
            double right = item.Rect.Right;
            double bottom = item.Rect.Bottom;

            Rect rect = CreateRect(left, top, right, bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }
        //处理上边推拽
        private void HandleTopMove(Point start, Point end)
        {
            // Only the vertical offset is used: the top edge moves and the bottom edge stays.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetY = offSetY / ratio;
            double left = item.Rect.Left;
            double top = item.Rect.Top + offSetY;
            double right = item.Rect.Right;
            double bottom = item.Rect.Bottom;

            Rect rect = CreateRect(left, top, right, bottom);

            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }
        //处理下边推拽
        private void HandleBottomMove(Point start, Point end)
        {
            // Only the vertical offset is used: the bottom edge moves and the top edge stays.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            double offSetY = (end.Y - start.Y);
            double ratio = GetMonitorSizeX();
            offSetY = offSetY / ratio;
            double left = item.Rect.Left;
            double top = item.Rect.Top;
            double right = item.Rect.Right;
            double bottom = item.Rect.Bottom + offSetY;

            Rect rect = CreateRect(left, top, right, bottom);
            if (!IsRectVaild(_monitorManager.LogicRectToRelativeRect(rect)))
            {
                return;
            }
            SetDragRectByLogicRect(rect);
        }

        /// <summary>
        /// Smallest region size that IsRectVaild accepts; a handle drag that would shrink the
        /// region below 1x1 is ignored.
        /// </summary>
        private readonly double minWidth = 1;
        private readonly double minHeight = 1;

        /// <summary>
        /// Used while drawing a new selection. Unlike IsRectVaild, it allows zero width and height,
        /// which the first move after mouse-down can have. Coordinates must be monitor-relative,
        /// between 0 and the monitor's width and height.
        /// </summary>
        private bool IsSelectRectValid(Rect rc)
        {
            if (rc.Width > _monitorRec.Width || rc.Height > _monitorRec.Height)
                return false;
            if (rc.Width < 0 || rc.Height < 0)
                return false;
            if (rc.Left < 0 || rc.Top < 0 || rc.Right > _monitorRec.Width || rc.Bottom > _monitorRec.Height)
                return false;
            return true;
        }

        /// <summary>
        /// Used for handle drags. It rejects a rect that is larger than the monitor, smaller than
        /// minWidth by minHeight, or reaching past the monitor's relative bounds.
        /// </summary>
        private bool IsRectVaild(Rect rc)
        {
            if (rc.Width > _monitorRec.Width || rc.Height > _monitorRec.Height)
                return false;
            if (rc.Width < minWidth || rc.Height < minHeight)
                return false;
            if (rc.Left < 0 || rc.Top < 0 || rc.Right > _monitorRec.Width || rc.Bottom > _monitorRec.Height)
                return false;
            return true;
        }

        #region 自定义截取区域

        /// <summary>
        /// Enters selection mode. The main window is minimized, SelectGrid is hidden, a translucent
        /// dark mask with lineGrid shown covers the window, and the border shrinks to zero until
        /// the mask is pressed.
        /// </summary>
        private void DoCustomSelect()
        {
            _isSelectMode = true;
            // 0x4000 is the Win32 MOD_NOREPEAT flag, not a modifier key. Plain Escape therefore
            // fires the hotkey, and holding it down sends a single WM_HOTKEY. The hotkey is
            // system-wide while selecting, so Escape reaches WindowsMsgHandle even without focus.
            uint modNoRepeat = 0x4000;
            IntPtr handle = new WindowInteropHelper(this).Handle;
            RegisterHotKey(handle, Settings.Instance.ExitCustomID, modNoRepeat, Convert.ToUInt32(KeyInterop.VirtualKeyFromKey(Key.Escape)));
            MainWindow.Instance.WindowState = WindowState.Minimized;
            SelectGrid.Visibility = Visibility.Hidden;
            var bursh = new SolidColorBrush();
            bursh.Color = Color.FromArgb(100, 23, 23, 23);
            MaskCanvas.Background = bursh;
            lineGrid.Visibility = Visibility.Visible;
            MaskCanvas.Visibility = Visibility.Visible;
            MainBorder.BorderThickness = new Thickness(2);
            ResetSizeByLogicRect(new Rect());
        }

        /// <summary>
        /// Reverses the visual changes of DoCustomSelect and releases Escape. It leaves item.Rect
        /// and _dragRect alone, so callers set the region themselves afterwards.
        /// </summary>
        private void EndCustomSelect()
        {
            _isSelectMode = false;
            // Escape goes back to other programs once selection ends.
            UnregisterHotKey(new WindowInteropHelper(this).Handle, Settings.Instance.ExitCustomID);
            SelectGrid.Visibility = Visibility.Visible;

            MaskCanvas.Background = Brushes.Transparent;
            MainBorder.BorderThickness = new Thickness(0);
            
            // Removing the clip makes the mask whole again before it is hidden, so the next
            // selection starts without a hole.
            MaskCanvas.Clip = null;
            lineGrid.Visibility = Visibility.Hidden;
            MaskCanvas.Visibility = Visibility.Hidden;
            MainWindow.Instance.WindowState = WindowState.Normal;
        }
        #endregion
        /// <summary>
        /// IsEnabled is checked apart from the else-if chain, so it is mirrored whatever else is
        /// checked. Rect moves the border, MonitorName repositions the window, and CustomSelect
        /// enters selection mode.
        /// </summary>
        public void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;

            if ("IsEnabled".Equals(e.PropertyName) && sender is ScreenShotSettingItem)
            {
                this.IsEnabled = (sender as ScreenShotSettingItem).IsEnabled;
            }
            if (e.PropertyName == "Rect")
            {
                ResetSizeByLogicRect(item.Rect);
            }
            else if (e.PropertyName == "MonitorName")
            {
                ResetPlace();
            }
            else if(e.PropertyName == "CustomSelect")
            {
                DoCustomSelect();
                
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old item to the new one, so only the
        /// current item drives the window. ResetPlace runs first so the window sits over the new
        /// monitor before the border is placed.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            ScreenShotSettingItem oldItem = e.OldValue as ScreenShotSettingItem;
            if (oldItem != null)
            {
                oldItem.PropertyChanged -= OnDataContextPropertyChanged;
            }
            ScreenShotSettingItem newValue = e.NewValue as ScreenShotSettingItem;
            if (newValue != null)
            {
                newValue.PropertyChanged += OnDataContextPropertyChanged;
            }
            ResetPlace();
            if (newValue != null)
            {
                ResetSizeByLogicRect(newValue.Rect);
            }
        }

        /// <summary>
        /// 窗口加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContextChanged is hooked only here. The item that ShowWindow set before Show is
            // therefore picked up by the code below, not by OnDataContextChanged.
            DataContextChanged += OnDataContextChanged;

            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

            if (item == null)
                return;
            // Removing the handler first keeps a single subscription even if OnDataContextChanged
            // already attached it.
            item.PropertyChanged -= OnDataContextPropertyChanged;
            item.PropertyChanged += OnDataContextPropertyChanged;
            ResetPlace();
            ResetSizeByLogicRect(item.Rect);
        }
        

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes what this_Loaded attached, so the item's event no longer references this
            // closed window.
            DataContextChanged -= OnDataContextChanged;
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item != null)
                item.PropertyChanged -= OnDataContextPropertyChanged;
            // Clearing the instance here lets ShowWindow open a new overlay after the window
            // closes by any path; a followed window is traced only while the overlay is shown.
            _instance = null;
            MainModel.Instance.IsShowScreenShootRect = false;
        }

        #region 自定义

        /// <summary>
        /// Drawing starts only in selection mode. The lines are hidden, the border is reset to
        /// zero, and the press point is stored in logical form. The mouse is then captured so moves
        /// and the release still reach the mask outside its bounds.
        /// </summary>
        private void MaskCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            if (!_isSelectMode)
                return;
            _isSelectArea = true;
            lineGrid.Visibility = Visibility.Hidden;
            ResetSizeByLogicRect(new Rect());
            _startPoint = _monitorManager.VisualToLogicalPoint(Mouse.GetPosition(this));
            MaskCanvas.CaptureMouse();
        }

        /// <summary>
        /// With no drawing in progress, this only moves the crosshair lines to the cursor while
        /// they are visible. Otherwise it rebuilds the selection from the press point and the
        /// current point.
        /// </summary>
        private void MaskCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;


            // A move with the left button up ends drawing, so a later move without a pressed
            // button never extends the selection.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                _isSelectArea = false;
            }

            if (!_isSelectArea)
            {
                if (lineGrid.Visibility == Visibility.Visible)
                {
                    Point mp = Mouse.GetPosition(this);
                    leftlineGrid.Height = new GridLength(mp.Y);
                    toplineGrid.Width = new GridLength(mp.X);
                }
            }
            else
            {
                Point currentPoint = _monitorManager.VisualToLogicalPoint(Mouse.GetPosition(this));
                var ratio = GetMonitorSizeX();
                // Taking the minimum and the absolute difference lets the user drag in any
                // direction. Example: press at 800,600 and move to 500,700 with ratio 1 gives left
                // 500, top 600, width 300 and height 100.
                var left = Math.Min(_startPoint.X, currentPoint.X) / ratio;
                var top = Math.Min(_startPoint.Y, currentPoint.Y) / ratio;
                var width = Math.Abs(_startPoint.X - currentPoint.X) / ratio;
                var height = Math.Abs(_startPoint.Y - currentPoint.Y) / ratio;
                Rect rect = MonitorManager.GetMonitorLogicRec(item.MonitorName);
                Rect logicSelectRect = new Rect(left, top, width, height);
                // Moves that would leave the monitor are skipped, so the last valid selection
                // stays shown.
                if (!IsSelectRectValid(logicSelectRect))
                    return;

                var dpi = VisualTreeHelper.GetDpi(this);

                // Converts to window units for the clip: the logical value times the ratio, over
                // the DPI scale, as in ResetSizeByLogicRect.
                logicSelectRect = new Rect(logicSelectRect.Left * ratio / dpi.DpiScaleX, logicSelectRect.Top * ratio / dpi.DpiScaleY,
                    logicSelectRect.Width * ratio / dpi.DpiScaleX, logicSelectRect.Height * ratio / dpi.DpiScaleY);


                // Excluding the selection from a full-canvas rectangle leaves the dark mask
                // everywhere except over the selected area.
                var combine = new CombinedGeometry();
                combine.GeometryCombineMode = GeometryCombineMode.Exclude;
                combine.Geometry2 = new RectangleGeometry(logicSelectRect);
                combine.Geometry1 = new RectangleGeometry(new Rect(0, 0, MainCanvas.ActualWidth, MainCanvas.ActualHeight));
                // Adding the monitor origin back gives the absolute logical form that item.Rect
                // uses.
                _dragRect = new Rect(left + rect.Left, top + rect.Top, width, height);
                MaskCanvas.Clip = combine;
                ResetSizeByLogicRect(_dragRect);
            }
        }

        /// <summary>
        /// Commits the drawn region. item.Rect is set first, then selection mode ends, and the
        /// border is redrawn from _dragRect before UpdateCustomToDevice is called. A click without
        /// a move commits whatever _dragRect held before.
        /// </summary>
        private void MaskCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            if (!_isSelectMode)
                return;
            _isSelectArea = false;
            item.Rect = _dragRect;
            MaskCanvas.ReleaseMouseCapture();
            EndCustomSelect();
            ResetSizeByLogicRect(_dragRect);
            item.UpdateCustomToDevice();
        }

        #endregion

        #region 拖拽统一响应函数

        /// <summary>
        /// Each handle's mouse-down starts a drag through SetStartDrag. Only when an item exists
        /// does it record the dragged part and set a matching resize cursor.
        /// </summary>
        private void RightLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.R;
            Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void LeftLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.L;
            Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void BottomLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.B;
            Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void TopLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.T;
            Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void LeftTopButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.LT;
            Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }


        private void RightTopButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.RT;
            Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        private void LeftBottomButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.LB;
            Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        private void RightBottomButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.RB;
            Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        /// <summary>
        /// The center handle moves the region without resizing it.
        /// </summary>
        private void CenterButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!SetStartDrag())
                return;
            _curType = DragType.C;
            Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        #endregion

        /// <summary>
        /// Returns false without an item, so the handlers leave _curType unchanged. The start point
        /// comes from MonitorManager.GetCursorPoint, the same source this_MouseMove uses, so
        /// offsets share one coordinate space. Capturing the mouse keeps the drag going once the
        /// cursor leaves the handle.
        /// </summary>
        bool SetStartDrag()
        {
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return false;
            _isDraging = true;
            // The drag starts from the committed region, so a click without a move keeps it.
            _dragRect = item.Rect;
            _startPoint = MonitorManager.GetCursorPoint();
            CaptureMouse();
            return true;
        }

        /// <summary>
        /// Ends a handle drag by committing _dragRect to item.Rect and then calling
        /// UpdateCustomToDevice. Because moves rejected by validation never reached _dragRect, what
        /// is committed is the last valid rect.
        /// </summary>
        private void this_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDraging)
                return;
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            _isDraging = false;
            _curType = DragType.None;
            Cursor = System.Windows.Input.Cursors.Arrow;
            item.Rect = _dragRect;
            item.UpdateCustomToDevice();
            ReleaseMouseCapture();
        }

        private void this_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraging)
                return;
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
                return;
            // Every move passes the original start point. Handlers therefore apply the total
            // offset since mouse-down to item.Rect instead of adding up step deltas.
            Point end = MonitorManager.GetCursorPoint();
            switch (_curType)
            {
                case DragType.R:
                    HandleRightMove(_startPoint, end);
                    break;
                case DragType.L:
                    HandleLeftMove(_startPoint, end);
                    break;
                case DragType.T:
                    HandleTopMove(_startPoint, end);
                    break;
                case DragType.B:
                    HandleBottomMove(_startPoint, end);
                    break;
                case DragType.LT:
                    HandleLeftTopMove(_startPoint, end);
                    break;
                case DragType.LB:
                    HandleLeftBottompMove(_startPoint, end);
                    break;
                case DragType.RT:
                    HandleRightTopMove(_startPoint, end);
                    break;
                case DragType.RB:
                    HandleRightBottomMove(_startPoint, end);
                    break;
                case DragType.C:
                    HandleCenterMove(_startPoint, end);
                    break;
            }

        }


        #region 热键处理
        /// <summary>
        /// 0x0312 is the Win32 WM_HOTKEY message, and wParam carries the id given to
        /// RegisterHotKey. handled is never set, so every message still goes on to normal
        /// processing.
        /// </summary>
        public IntPtr WindowsMsgHandle(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)

        {

            switch (msg)

            {

                case 0x0312:

                    if (wParam == (IntPtr)Settings.Instance.ExitCustomID)

                    {
                        // Escape cancels selection. UpdateFullScreenToDevice is called, selection
                        // mode ends, and the border shows the monitor's full logical rect, while
                        // item.Rect is left as it was.
                        if (_isSelectMode)      //只在自定义区域状态下退出自定义状态
                        {
                            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;

                            if (item != null)
                            {

                                item.UpdateFullScreenToDevice();
                                EndCustomSelect();

                                _dragRect = MonitorManager.GetMonitorLogicRec(item.MonitorName);

                                ResetSizeByLogicRect(_dragRect);
                            }
                        }
                    }

                    break;

            }





            return IntPtr.Zero;

        }

        /// <summary>
        /// This window's HwndSource, captured in OnSourceInitialized.
        /// </summary>
        HwndSource hs = null;



        protected override void OnSourceInitialized(EventArgs e)

        {

            base.OnSourceInitialized(e);



            hs = PresentationSource.FromVisual(this) as HwndSource;

            // The hook needs the HwndSource, which exists only from OnSourceInitialized on. The
            // hotkey registered in DoCustomSelect delivers its messages through this hook.
            hs.AddHook(new HwndSourceHook(WindowsMsgHandle));




        }

        #endregion


    }
}
