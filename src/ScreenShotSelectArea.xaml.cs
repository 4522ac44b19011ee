/*
 * Shows a topmost, borderless window spread over the whole capture area
 * (Settings.Instance.TotalRect) and draws a bordered rectangle for the Rect of a
 * ScreenShotSettingItem, which the user can resize with eight small handle buttons or move with a
 * center button. ShowWindow creates the single instance and sets its DataContext; Loaded then
 * hooks the item's PropertyChanged and the per-frame CompositionTarget.Rendering callback. A left
 * press on any handle records that button and the cursor position in _isDrag, _dragButton and
 * _startPoint. Each later frame turns the cursor delta into a new rectangle, clamped to TotalRect
 * and to a 160 by 120 minimum, and previews it on the border. When the button is released, the
 * result is written back to item.Rect.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using Cursors = System.Windows.Input.Cursors;

namespace MCLiveCapture
{
    /// <summary>
    /// 专门用户截屏监控范围的不透明窗口
    /// </summary>
    public class ScreenShotSelectArea : Window
    {
        /// <summary>
        /// 左上窗口按钮名称
        /// </summary>
        private const string _LeftTopButtonName = "LeftTop";
        /// <summary>
        /// 中上窗口按钮名称
        /// </summary>
        private const string _CenterTopButtonName = "CenterTop";
        /// <summary>
        /// 右上窗口按钮名称
        /// </summary>
        private const string _RightTopButtonName = "RightTop";
        /// <summary>
        /// 左中窗口按钮名称
        /// </summary>
        private const string _LeftCenterButtonName = "LeftCenter";
        /// <summary>
        /// 右中窗口按钮名称
        /// </summary>
        private const string _RightCenterButtonName = "RightCenter";
        /// <summary>
        /// 左下窗口按钮名称
        /// </summary>
        private const string _LeftBottomButtonName = "LeftBottom";
        /// <summary>
        /// 中下窗口按钮名称
        /// </summary>
        private const string _CenterBottomButtonName = "CenterBottom";
        /// <summary>
        /// 右下窗口按钮名称
        /// </summary>
        private const string _RightBottomButtonName = "RightBottom";
        /// <summary>
        /// 整体移动按钮按钮名称
        /// </summary>
        private const string _DragButtonName = "DragButton";

        #region 内部成员
        /// <summary>
        /// 是否正在拖拽区域
        /// </summary>
        private bool _isDrag = false;
        /// <summary>
        /// 当前拖拽按钮
        /// </summary>
        private Button _dragButton = null;
        /// <summary>
        /// 单击点位置
        /// </summary>
        private Point _startPoint = new Point();

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ScreenShotSelectArea()
        {
            //载入以及退出窗口的处理函数载入
            this.Loaded += new RoutedEventHandler(this_Loaded);
            // Unloaded detaches every per-window subscription and clears the static instance, so
            // ShowWindow can open a fresh window afterwards.
            this.Unloaded += new RoutedEventHandler(this_UnLoaded);

            //加载窗口样式（Window的基类样式）
            AllowsTransparency = true;
            // FindResource throws if a key is missing; the "as" casts only yield null when the
            // resource exists with a different type.
            Style = FindResource("WindowStyle") as Style;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = FindResource("Skin02_ScreenShotSelectAreaBackground_Brush") as SolidColorBrush;
            Topmost = true;
            BorderThickness = new Thickness(0);
            // The window itself has zero thickness, so this brush has no visible effect; the
            // visible outline is the inner Border below.
            BorderBrush = FindResource("Skin02_ScreenShotSelectAreaBorder_Brush") as SolidColorBrush;

            //构造中间Canvas，承载Border、Grid
            Canvas mainCanvas = new Canvas();

            //构造border，承载边线
            Border mainBorder = new Border();
            // This one-pixel Border is the selection rectangle; ResetSize moves and sizes it
            // inside the canvas.
            mainBorder.BorderBrush = FindResource("Skin02_ScreenShotSelectAreaBorder_Brush") as SolidColorBrush;
            mainBorder.BorderThickness = new Thickness(1);

            //构造grid，承载按钮
            Grid mainGrid = new Grid();
            // The Grid fills the Border, so the aligned handle buttons follow the border's corners
            // and edge midpoints as it resizes.
            mainBorder.Child = mainGrid;

            // ResetSize finds the border as Children[0] of the window content, so it must stay the
            // canvas's first child.
            mainCanvas.Children.Add(mainBorder);

            // This makes the canvas the window's Content, which is what ResetSize casts back to
            // Canvas.
            AddChild(mainCanvas);

            //初始化按钮，注册按钮事件
            InitButton(mainGrid);

            ResetPlace();
        }

        /// <summary>
        /// Covers the whole capture area with the window. Pixel values are turned into WPF units by
        /// dividing by Dpi/96; with DpiX 144 the factor is 1.5, so a TotalRect width of 1920 gives
        /// a window width of 1280. Left and Top are also divided by ScaleX and ScaleY, while Width
        /// and Height are not.
        /// </summary>
        private void ResetPlace()
        {
            Left = Settings.Instance.TotalRect.Left / Settings.Instance.ScaleX / (Settings.Instance.DpiX / 96f);
            Top = Settings.Instance.TotalRect.Top / Settings.Instance.ScaleY / (Settings.Instance.DpiY / 96f);
            Width = Settings.Instance.TotalRect.Width / (Settings.Instance.DpiX / 96f);
            Height = Settings.Instance.TotalRect.Height / (Settings.Instance.DpiY / 96f);
        }

        /// <summary>
        /// Holds the one open window; ShowWindow checks it and both ShutDown and Unloaded reset it
        /// to null.
        /// </summary>
        private static ScreenShotSelectArea _instance = null;
        #endregion

        #region 生命周期事件
        /// <summary>
        /// 窗口载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContextChanged is hooked only here, so the context set by ShowWindow before Show
            // is not seen by that handler; the code below reads DataContext directly to cover it.
            DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);

            // Rendering fires once per rendered frame; the drag loop polls the mouse there instead
            // of using move events.
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);

            ScreenShotSettingItem item = this.DataContext as ScreenShotSettingItem;
            if (item == null)
            {
                return;
            }

            // Removing the handler before adding it prevents a second subscription if Loaded runs
            // again, because delegates with the same target and method compare equal.
            item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnDataContextPropertyChanged);
            item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnDataContextPropertyChanged);
            // Sizes the border to the item's current rectangle before the first frame is shown.
            ResetSize(item.Rect);
            ResetPlace();
        }
        /// <summary>
        /// 窗口退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Every subscription made in Loaded and OnDataContextChanged is undone here, so the
            // item and the static Rendering event no longer reference this window.
            DataContextChanged -= new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item != null)
                item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnDataContextPropertyChanged);

            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);

            // Lets ShowWindow create a new window after this one has been unloaded by any route,
            // not only through ShutDown.
            _instance = null;
        }
        #endregion

        #region 数据源处理
        /// <summary>
        /// Moves the PropertyChanged subscription from the old item to the new one, so only the
        /// current context drives the border.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScreenShotSettingItem item = e.OldValue as ScreenShotSettingItem;
            if (item != null)
            {
                item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }

            ScreenShotSettingItem newItem = e.NewValue as ScreenShotSettingItem;
            if (newItem != null)
            {
                newItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }

        }

        /// <summary>
        /// Keeps the window in step with the item: its IsEnabled flag is mirrored onto the window,
        /// and a change of Rect, including the write made when a drag ends, resizes the border.
        /// </summary>
        public void OnDataContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ScreenShotSettingItem item = this.DataContext as ScreenShotSettingItem;
            if (item == null)
            {
                return;
            }

            // The value is read from the sender rather than from DataContext, so it takes the flag
            // of whichever item raised the event.
            if ("IsEnabled".Equals(e.PropertyName) && sender is ScreenShotSettingItem)
            {
                IsEnabled = (sender as ScreenShotSettingItem).IsEnabled;
            }

            if (e.PropertyName == "Rect")
            {
                ResetSize(item.Rect);
            }
        }

        /// <summary>
        /// 重设窗口布局
        /// </summary>
        /// <param name="rec"></param>
        private void ResetSize(Rect rec)
        {
            // Returns quietly if the content tree is not the canvas and border built in the
            // constructor.
            Canvas mainCanvas = Content as Canvas;
            if (mainCanvas == null || mainCanvas.Children.Count == 0)
            {
                return;
            }

            Border mainBorder = mainCanvas.Children[0] as Border;
            if (mainBorder == null)
            {
                return;
            }
            // The border is placed relative to the window, so the capture area's origin is
            // subtracted before the DPI factor is applied. With TotalRect.Left 0, DpiX 144 and
            // rec.Left 300, the border sits at 200.
            Canvas.SetLeft(mainBorder, (rec.Left - Settings.Instance.TotalRect.Left) / (Settings.Instance.DpiX / 96f));
            // Same conversion as the horizontal case above, using the Top edges and DpiY.
            Canvas.SetTop(mainBorder, (rec.Top - Settings.Instance.TotalRect.Top) / (Settings.Instance.DpiY / 96f));
            // Only the DPI factor applies to the size, since the size does not depend on the
            // origin.
            mainBorder.Width = rec.Width / (Settings.Instance.DpiX / 96f);
            mainBorder.Height = rec.Height / (Settings.Instance.DpiY / 96f);
        }
        #endregion

        #region 相关功能
        /// <summary>
        /// 按钮的鼠标按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_MouseDown(object sender, RoutedEventArgs e)
        {
            // Wired through NewButton to PreviewMouseLeftButtonDown of every handle, so sender is
            // the handle that was pressed.
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            _dragButton = button;
            // The start point stays fixed for the whole drag; each frame measures the total offset
            // from here against the unchanged item.Rect, so offsets do not add up frame after
            // frame.
            _startPoint = MonitorManager.GetCursorPoint();
            _isDrag = true;
        }


        /// <summary>
        /// Runs every frame. While a drag is active it computes a candidate rectangle from the
        /// cursor offset and the pressed handle, previews it with ResetSize, and on the frame where
        /// the left button is found released it stores the rectangle in item.Rect instead.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_isDrag == false)
            {
                return;
            }

            // The release is detected by polling, so the final frame still computes a rectangle
            // and commits it.
            bool isTail = false;
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                _isDrag = false;
                isTail = true;
            }


            // If there is no item, the frame is dropped; after a release _isDrag is already false,
            // so nothing is committed.
            ScreenShotSettingItem item = DataContext as ScreenShotSettingItem;
            if (item == null)
            {
                return;
            }

            //获取当前的鼠标位置
            Point cursorPoint = MonitorManager.GetCursorPoint();

            //计算得到新的区域
            Rect newRect = new Rect();
            //移动距离
            double dx = cursorPoint.X - _startPoint.X;
            // The offsets are added straight to item.Rect coordinates, so the cursor points are
            // treated in the same units as Rect and TotalRect.
            double dy = cursorPoint.Y - _startPoint.Y;
            //最小宽度和高度
            double minWidth = 160;
            // These minimums are in Rect units and are enforced by the four edge limits below.
            double minHeight = 120;
            //左上角可拖拽的最大值和最小值
            double newRectLeftMin = Math.Max(Settings.Instance.TotalRect.Left, Math.Min(item.Rect.Right - minWidth, item.Rect.Left + dx));
            // Each candidate edge is the original edge plus the offset, kept at least the minimum
            // size away from the opposite edge and inside TotalRect. With Left 100, Right 500 and
            // dx 300, Left+dx is 400 but Right-160 is 340, so the left edge stops at 340; with dx
            // -200 and TotalRect.Left 0 it stops at 0.
            double newRectTopMin = Math.Max(Settings.Instance.TotalRect.Top, Math.Min(item.Rect.Bottom - minHeight, item.Rect.Top + dy));
            //右下角可拖拽的最大和最小值
            double newRectRightMax = Math.Min(Settings.Instance.TotalRect.Right, Math.Max(item.Rect.Left + minWidth, item.Rect.Right + dx));
            // Same limits for the right and bottom edges; every case reads only the edges its
            // handle moves.
            double newRectBottomMax = Math.Min(Settings.Instance.TotalRect.Bottom, Math.Max(item.Rect.Top + minHeight, item.Rect.Bottom + dy));
            //等比更新
            bool isAysn = ConfigureUtils.GetSelectAreaAysn() == 1;
            //新矩形中心点
            double midX = (item.Rect.Left + item.Rect.Right) / 2;
            // The midpoint is taken from the rectangle as it was at press time; the center-edge
            // handles grow or shrink symmetrically around it when scaling proportionally.
            double midY = (item.Rect.Top + item.Rect.Bottom) / 2;
            //计算新矩形
            switch (_dragButton.Name)
            {
                #region 左上窗口线
                // Top-left handle: the bottom-right corner stays fixed.
                case _LeftTopButtonName:
                    // When the configuration value is 1, both axes share one scale factor so the
                    // aspect ratio is kept.
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((item.Rect.Right - newRectLeftMin) / item.Rect.Width, (item.Rect.Bottom - newRectTopMin) / item.Rect.Height);
                        //与可选的最小矩形做比较
                        double minRatio = Math.Min((item.Rect.Right - Settings.Instance.TotalRect.Left) / item.Rect.Width, (item.Rect.Bottom - Settings.Instance.TotalRect.Top) / item.Rect.Height);
                        // The factor is the larger of the two clamped edge ratios, capped by the
                        // largest scale that keeps the fixed corner's opposite sides inside
                        // TotalRect. With Rect (100,100,400,300), TotalRect at 0,0, dx -100 and dy
                        // -20: edges 0 and 80 give ratios 1.25 and 1.067, so 1.25; the cap is
                        // min(1.25, 1.33), so the result is left 0, top 25.
                        ratio = Math.Min(minRatio, ratio);
                        newRectLeftMin = item.Rect.Right - item.Rect.Width * ratio;
                        newRectTopMin = item.Rect.Bottom - item.Rect.Height * ratio;
                    }
                    Point newPoint1 = new Point(newRectLeftMin, newRectTopMin);
                    newRect = GetRec(newPoint1, item.Rect.BottomRight);
                    break;
                #endregion

                #region 中上窗口线
                // Top-center handle: only the top edge follows the cursor; the bottom stays fixed.
                case _CenterTopButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max(minWidth / item.Rect.Width, (item.Rect.Bottom - newRectTopMin) / item.Rect.Height);
                        //左小于中轴线，右大于中轴线小于最大
                        double minRatio = (item.Rect.Bottom - Settings.Instance.TotalRect.Top) / item.Rect.Height;
                        // In proportional mode the width scales around midX, so each side needs
                        // half the added width. With midX 300, width 400 and TotalRect from 0 to
                        // 1000, the right allows 3.5 but the left allows 1.5, so the factor is
                        // capped at 1.5.
                        minRatio = Math.Min(minRatio, (Settings.Instance.TotalRect.Right - midX) / item.Rect.Width * 2);
                        minRatio = Math.Min(minRatio, (midX - Settings.Instance.TotalRect.Left) / item.Rect.Width * 2);
                        ratio = Math.Min(minRatio, ratio);
                        // The ratio has a floor of 160/width, so the width never drops below the
                        // minimum even though the top edge alone would allow it.
                        newRectTopMin = item.Rect.Bottom - item.Rect.Height * ratio;
                        newRectRightMax = midX + item.Rect.Width * ratio / 2;
                        newRectLeftMin = midX - item.Rect.Width * ratio / 2;
                    }
                    else
                    {
                        // Without proportional scaling the sides are reset to the original ones,
                        // discarding the horizontal offset.
                        newRectLeftMin = item.Rect.Left;
                        newRectRightMax = item.Rect.Right;
                    }
                    Point newPoint1_c = new Point(newRectLeftMin, newRectTopMin);
                    Point newPoint2_c = new Point(newRectRightMax, item.Rect.Bottom);
                    newRect = GetRec(newPoint1_c, newPoint2_c);
                    break;
                #endregion

                #region 右上窗口线
                // Top-right handle: the bottom-left corner stays fixed; the cap uses the room to
                // TotalRect's right and top.
                case _RightTopButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((newRectRightMax - item.Rect.Left) / item.Rect.Width, (item.Rect.Bottom - newRectTopMin) / item.Rect.Height);
                        // The cap is the scale at which the rectangle would reach TotalRect's
                        // right or top edge, whichever comes first.
                        double minRatio = Math.Min((Settings.Instance.TotalRect.Right - item.Rect.Left) / item.Rect.Width, (item.Rect.Bottom - Settings.Instance.TotalRect.Top) / item.Rect.Height);
                        ratio = Math.Min(minRatio, ratio);
                        newRectTopMin = item.Rect.Bottom - item.Rect.Height * ratio;
                        newRectRightMax = item.Rect.Left + item.Rect.Width * ratio;
                    }
                    // The left edge comes from item.Rect, so no separate branch is needed to pin
                    // it.
                    Point newPoint1_r = new Point(item.Rect.Left, newRectTopMin);
                    Point newPoint2_r = new Point(newRectRightMax, item.Rect.Bottom);
                    newRect = GetRec(newPoint1_r, newPoint2_r);
                    break;
                #endregion

                #region 左中窗口线
                // Left-center handle: the vertical mirror of the top-center case, scaling height
                // around midY with a floor of 120/height.
                case _LeftCenterButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((item.Rect.Right - newRectLeftMin) / item.Rect.Width, minHeight / item.Rect.Height);
                        // The cap is the room to TotalRect's left edge, then twice the room above
                        // and below midY relative to the height.
                        double minRatio = (item.Rect.Right - Settings.Instance.TotalRect.Left) / item.Rect.Width;
                        minRatio = Math.Min(minRatio, (Settings.Instance.TotalRect.Bottom - midY) / item.Rect.Height * 2);
                        minRatio = Math.Min(minRatio, (midY - Settings.Instance.TotalRect.Top) / item.Rect.Height * 2);
                        ratio = Math.Min(minRatio, ratio);
                        newRectLeftMin = item.Rect.Right - item.Rect.Width * ratio;
                        newRectTopMin = midY - item.Rect.Height * ratio / 2;
                        newRectBottomMax = midY + item.Rect.Height * ratio / 2;
                    }
                    else
                    {
                        // Without proportional scaling the top and bottom stay where they were;
                        // only the left edge moves.
                        newRectTopMin = item.Rect.Top;
                        newRectBottomMax = item.Rect.Bottom;
                    }
                    Point newPoint1_lc = new Point(newRectLeftMin, newRectTopMin);
                    Point newPoint2_lc = new Point(item.Rect.Right, newRectBottomMax);
                    newRect = GetRec(newPoint1_lc, newPoint2_lc);
                    break;
                #endregion

                #region 右中窗口线
                // Right-center handle: as left-center, but the left edge stays fixed and the right
                // edge follows the cursor.
                case _RightCenterButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((newRectRightMax - item.Rect.Left) / item.Rect.Width, minHeight / item.Rect.Height);
                        // The cap starts from the room to TotalRect's right edge, then the
                        // vertical room around midY as before.
                        double minRatio = (Settings.Instance.TotalRect.Right - item.Rect.Left) / item.Rect.Width;
                        minRatio = Math.Min(minRatio, (Settings.Instance.TotalRect.Bottom - midY) / item.Rect.Height * 2);
                        minRatio = Math.Min(minRatio, (midY - Settings.Instance.TotalRect.Top) / item.Rect.Height * 2);
                        ratio = Math.Min(minRatio, ratio);
                        newRectRightMax = item.Rect.Left + item.Rect.Width * ratio;
                        newRectTopMin = midY - item.Rect.Height * ratio / 2;
                        newRectBottomMax = midY + item.Rect.Height * ratio / 2;
                    }
                    else
                    {
                        newRectTopMin = item.Rect.Top;
                        newRectBottomMax = item.Rect.Bottom;
                    }
                    Point newPoint1_rc = new Point(item.Rect.Left, newRectTopMin);
                    Point newPoint2_rc = new Point(newRectRightMax, newRectBottomMax);
                    newRect = GetRec(newPoint1_rc, newPoint2_rc);
                    break;
                #endregion

                #region 左下窗口线
                // Bottom-left handle: the top-right corner stays fixed.
                case _LeftBottomButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((item.Rect.Right - newRectLeftMin) / item.Rect.Width, (newRectBottomMax - item.Rect.Top) / item.Rect.Height);
                        // The cap uses the room to TotalRect's left and bottom edges from the
                        // fixed corner.
                        double minRatio = Math.Min((item.Rect.Right - Settings.Instance.TotalRect.Left) / item.Rect.Width, (Settings.Instance.TotalRect.Bottom - item.Rect.Top) / item.Rect.Height);
                        ratio = Math.Min(minRatio, ratio);
                        newRectLeftMin = item.Rect.Right - item.Rect.Width * ratio;
                        newRectBottomMax = item.Rect.Top + item.Rect.Height * ratio;
                    }
                    Point newPoint1_l = new Point(newRectLeftMin, item.Rect.Top);
                    Point newPoint2_l = new Point(item.Rect.Right, newRectBottomMax);
                    newRect = GetRec(newPoint1_l, newPoint2_l);
                    break;
                #endregion

                #region 中下窗口线
                // Bottom-center handle: the mirror of top-center, with the top edge fixed and the
                // bottom edge following the cursor.
                case _CenterBottomButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max(minWidth / item.Rect.Width, (newRectBottomMax - item.Rect.Top) / item.Rect.Height);
                        // The cap starts from the room below the fixed top edge, then the
                        // horizontal room around midX as in the top-center case.
                        double minRatio = (Settings.Instance.TotalRect.Bottom - item.Rect.Top) / item.Rect.Height;
                        minRatio = Math.Min(minRatio, (Settings.Instance.TotalRect.Right - midX) / item.Rect.Width * 2);
                        minRatio = Math.Min(minRatio, (midX - Settings.Instance.TotalRect.Left) / item.Rect.Width * 2);
                        ratio = Math.Min(minRatio, ratio);
                        newRectBottomMax = item.Rect.Top + item.Rect.Height * ratio;
                        newRectRightMax = midX + item.Rect.Width * ratio / 2;
                        newRectLeftMin = midX - item.Rect.Width * ratio / 2;
                    }
                    else
                    {
                        newRectLeftMin = item.Rect.Left;
                        newRectRightMax = item.Rect.Right;
                    }
                    Point newPoint1_cb = new Point(newRectLeftMin, item.Rect.Top);
                    Point newPoint2_cb = new Point(newRectRightMax, newRectBottomMax);
                    newRect = GetRec(newPoint1_cb, newPoint2_cb);
                    break;
                #endregion

                #region 右下窗口线
                // Bottom-right handle: the top-left corner stays fixed; the cap uses the room to
                // TotalRect's right and bottom.
                case _RightBottomButtonName:
                    if (isAysn)
                    {
                        //在当前鼠标点计算
                        double ratio = Math.Max((newRectRightMax - item.Rect.Left) / item.Rect.Width, (newRectBottomMax - item.Rect.Top) / item.Rect.Height);
                        // The cap is the scale at which the rectangle would reach TotalRect's
                        // right or bottom edge, whichever comes first.
                        double minRatio = Math.Min((Settings.Instance.TotalRect.Right - item.Rect.Left) / item.Rect.Width, (Settings.Instance.TotalRect.Bottom - item.Rect.Top) / item.Rect.Height);
                        ratio = Math.Min(minRatio, ratio);
                        newRectBottomMax = item.Rect.Top + item.Rect.Height * ratio;
                        newRectRightMax = item.Rect.Left + item.Rect.Width * ratio;
                    }
                    Point newPoint1_rb = new Point(newRectRightMax, newRectBottomMax);
                    newRect = GetRec(item.Rect.TopLeft, newPoint1_rb);
                    break;
                #endregion

                #region 整体拖拽窗口
                // Center handle: moves the rectangle without resizing it.
                case _DragButtonName:

                    double x = item.Rect.Left + dx;
                    double y = item.Rect.Top + dy;
                    // This clamps only the origin; the checks below then pull the far edges back
                    // inside.
                    x = Math.Max(Settings.Instance.TotalRect.Left, Math.Min(Settings.Instance.TotalRect.Right, x));
                    y = Math.Max(Settings.Instance.TotalRect.Top, Math.Min(Settings.Instance.TotalRect.Bottom, y));
                    // With TotalRect.Right 1920, width 400 and x 1700, dx becomes -180 and x
                    // becomes 1520, so the right edge sits on the boundary. dx and dy are reused
                    // here as corrections.
                    if (x + item.Rect.Width > Settings.Instance.TotalRect.Right)
                    {
                        //右侧超长
                        dx = Settings.Instance.TotalRect.Right - x - item.Rect.Width;
                        x = x + dx;
                    }
                    // The same correction for the bottom edge, using the height.
                    if (y + item.Rect.Height > Settings.Instance.TotalRect.Bottom)
                    {
                        //下侧超长
                        dy = Settings.Instance.TotalRect.Bottom - y - item.Rect.Height;
                        y = y + dy;
                    }
                    // A rectangle larger than TotalRect would still overflow on the left or top
                    // after these corrections, since only the right and bottom edges are pulled
                    // back.
                    newRect = new Rect(x, y, item.Rect.Width, item.Rect.Height);

                    break;

                #endregion

                // An unrecognised handle name ends the frame without changing anything.
                default:
                    return;
            }

            // Writing item.Rect only on release keeps item.Rect, and therefore the base for the
            // offset, unchanged during the whole drag.
            if (isTail)
            {
                //松开鼠标的最终矩形
                item.Rect = newRect;
            }
            else
            {
                // Intermediate frames only move the border on screen; the item is not touched
                // until release.
                ResetSize(newRect);
            }

        }
        #endregion

        #region 通用方法
        /// <summary>
        /// 根据两个定点确定矩形
        /// </summary>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        private Rect GetRec(Point pt1, Point pt2)
        {
            // The two points are normalised so the Rect gets non-negative width and height
            // whichever corners are passed.
            Point leftTop = new Point(Math.Min(pt1.X, pt2.X), Math.Min(pt1.Y, pt2.Y));
            Point rightBottom = new Point(Math.Max(pt1.X, pt2.X), Math.Max(pt1.Y, pt2.Y));
            return new Rect(leftTop, rightBottom);
        }
        #endregion

        #region 窗口初始化
        /// <summary>
        /// 创建一个按钮
        /// </summary>
        /// <param name="hor"></param>
        /// <param name="ver"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="name"></param>
        /// <param name="cursor"></param>
        /// <returns></returns>
        private Button NewButton(HorizontalAlignment hor, VerticalAlignment ver, double width, double height, string name, Cursor cursor)
        {
            Button result = new Button();
            result.Name = name;
            result.HorizontalAlignment = hor;
            result.VerticalAlignment = ver;
            result.Width = width;
            result.Height = height;
            // The tunnelling Preview event runs before the Button handles the press itself, so the
            // drag start is always recorded.
            result.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this_MouseDown);
            result.Cursor = cursor;
            return result;
        }

        /// <summary>
        /// Eight 10 by 10 handles are aligned to the corners and edge midpoints of the grid, each
        /// with a resize cursor in its direction; the names must match the switch cases in
        /// CompositionTarget_Rendering.
        /// </summary>
        private void InitButton(Grid g)
        {
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Top, 10, 10, _LeftTopButtonName, Cursors.SizeNWSE));
            g.Children.Add(NewButton(HorizontalAlignment.Center, VerticalAlignment.Top, 10, 10, _CenterTopButtonName, Cursors.SizeNS));
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Top, 10, 10, _RightTopButtonName, Cursors.SizeNESW));
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Center, 10, 10, _LeftCenterButtonName, Cursors.SizeWE));
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Center, 10, 10, _RightCenterButtonName, Cursors.SizeWE));
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Bottom, 10, 10, _LeftBottomButtonName, Cursors.SizeNESW));
            g.Children.Add(NewButton(HorizontalAlignment.Center, VerticalAlignment.Bottom, 10, 10, _CenterBottomButtonName, Cursors.SizeNS));
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Bottom, 10, 10, _RightBottomButtonName, Cursors.SizeNWSE));
 
            // Added last so it sits on top of the other grid children at the center.
            Button dragButton = NewButton(HorizontalAlignment.Center, VerticalAlignment.Center, 20, 20, _DragButtonName, Cursors.Hand);
            dragButton.Style = FindResource("Skin02_SelectAreaDragButton_Style") as Style;

            g.Children.Add(dragButton);
        }

        #endregion

        #region 外部接口
        /// <summary>
        /// 显示窗口
        /// </summary>
        public static void ShowWindow(object obj)
        {
            // Only one window exists at a time; a second call while one is open does nothing and
            // ignores the new object.
            if (_instance != null)
            {
                return;
            }

            _instance = new ScreenShotSelectArea();
            // The DataContext is set before Show so the Loaded handler can find the item and size
            // the border.
            _instance.DataContext = obj;
            _instance.Show();
        }

        /// <summary>
        /// 退出已经弹出的窗口
        /// </summary>
        public static void ShutDown()
        {
            // Does nothing when no window is open.
            if (_instance == null)
            {
                return;
            }

            _instance.Close();
            // Cleared here as well as in Unloaded, so the reference is gone as soon as Close
            // returns.
            _instance = null;
        }
        #endregion
    }
}
