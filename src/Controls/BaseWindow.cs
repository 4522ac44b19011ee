/*
 * A WPF window that either keeps the system frame or draws its own, chosen per window by
 * CustomWindowStyle, with the static ForceSystemWindow able to force the system frame. In custom
 * mode it replaces the native style bits and clips the HWND to a rounded region built from
 * CornerRadius. It also keeps a matching WPF outline that mouse handlers hit-test to set the
 * cursor and start a native resize. OnSourceInitialized must run before any region work, since it
 * captures the handle and HwndSource that UpdateWindowRegion needs. A message hook lets subclasses
 * constrain live sizing through OnResizing and react through OnResized when a move or size loop
 * ends.
 */
namespace MCLiveCapture.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Interop;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    /// <summary>
    /// Declares the caption part that OnApplyTemplate looks up; a template without it leaves
    /// WindowCaption null.
    /// </summary>
    [TemplatePart(Name = "PART_WindowCaption", Type = typeof(WindowCaption))]
    public class BaseWindow : Window
    {
        /// <summary>
        /// 用于设置App里所有的窗口是否都采用系统标题绘制(帮助快速切换)
        /// </summary>
        private static bool s_ForceSystemWindow = false;
        /// <summary>
        /// 用于设置App里所有的窗口是否都采用系统标题绘制(帮助快速切换)
        /// </summary>
        public static bool ForceSystemWindow
        {
            get { return s_ForceSystemWindow; }
            // The value is only read in the constructor, so a change affects windows created
            // afterwards, not ones already open.
            set { s_ForceSystemWindow = value; }
        }

        #region Properties

        /// <summary>
        /// Identifies the <see cref="CustomWindowStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomWindowStyleProperty = DependencyProperty.Register(
            "CustomWindowStyle", 
            typeof(CustomWindowStyle), 
            typeof(BaseWindow), 
            new FrameworkPropertyMetadata(CustomWindowStyle.System, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Identifies the <see cref="ForceWindowStyleSystem"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ForceWindowStyleSystemPropertyKey = DependencyProperty.RegisterReadOnly(
            "ForceWindowStyleSystem", 
            typeof(bool), 
            typeof(BaseWindow), 
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="ForceWindowStyleSystem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ForceWindowStyleSystemProperty = ForceWindowStyleSystemPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="CornerRadiusProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BaseWindow),
                new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnCornerRadiusChanged));

        /// <summary>
        /// Filled by OnApplyTemplate; null until the template has been applied.
        /// </summary>
        private WindowCaption m_WindowCaption;
        private WindowRestoreMode m_WindowRestoreMode;
        /// <summary>
        /// Window outline in device-independent units, rebuilt by UpdateWindowRegion and stroked by
        /// GetResizeAction; while it is null, GetResizeAction finds no resize zone.
        /// </summary>
        private Geometry m_ResizeGeometry;
        /// <summary>
        /// True when all four corners are equal, so UpdateWindowRegion can use one
        /// rounded-rectangle region instead of a path; OnCornerRadiusChanged keeps it in step with
        /// CornerRadius.
        /// </summary>
        private bool m_UniformCornerRadius = true;
        /// <summary>
        /// Used only for hit-testing: an 8-wide stroke centred on the outline reaches 4 units
        /// inside the window edge, and its thickness is also the edge band width in
        /// GetResizeAction.
        /// </summary>
        private Pen m_ResizePen = new Pen(Brushes.Black, 8);
        /// <summary>
        /// Lower bound for each corner's resize square, so square or small-radius corners still get
        /// an 8 by 8 diagonal zone.
        /// </summary>
        private int m_MinCornerResizeSize = 8;
        /// <summary>
        /// Native handle and its HwndSource, both captured in OnSourceInitialized;
        /// UpdateWindowRegion returns early while the source is still null.
        /// </summary>
        private IntPtr m_Handle;
        private HwndSource m_HwndSource;
        private bool m_NoClipOnMaximized;
        private bool _isCloseWndVisible = true;
        private bool _allowDragMove = true;
        /// <summary>
        /// A single shared instance, so CloseOnEsc can remove exactly the binding it added.
        /// </summary>
        private KeyBinding _escKeyBinding = new KeyBinding(ApplicationCommands.Close, new KeyGesture(Key.Escape));
        private bool _closeOnEsc= false;

        [Category("Behavior")]
        public WindowRestoreMode WindowRestoreMode
        {
            get { return m_WindowRestoreMode; }
            set { m_WindowRestoreMode = value; }
        }

        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CustomWindowStyle CustomWindowStyle
        {
            get { return (CustomWindowStyle)GetValue(CustomWindowStyleProperty); }
            set { SetValue(CustomWindowStyleProperty, value); }
        }

        public bool ForceWindowStyleSystem
        {
            get { return (bool)GetValue(ForceWindowStyleSystemProperty); }
            private set { SetValue(ForceWindowStyleSystemPropertyKey, value); }
        }

        [Category("Appearance")]
        [Description("Sets the corner radius.")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// 窗口是否有关闭按钮。
        /// </summary>
        [Category("Appearance")]
        [Description("Show/Hide Close (X) button.")]
        public bool IsCloseWndVisible
        {
            get
            {
                return _isCloseWndVisible;
            }
            set
            {
                _isCloseWndVisible = value;
            }
        }

        [Category("Behavior")]
        public bool NoClipOnMaximized
        {
            get { return m_NoClipOnMaximized; }
            set
            {
                // The region is rebuilt only on an actual change; when true, a maximized window
                // gets no clipping region at all.
                if (m_NoClipOnMaximized != value)
                {
                    m_NoClipOnMaximized = value;
                    UpdateWindowRegion();
                }
            }
        }

        public WindowCaption WindowCaption
        {
            get { return m_WindowCaption; }
        }

        /// <summary>
        /// 获取或设置窗口内容大小
        /// </summary>
        public Size ContentSize
        {
            get
            {
                // Uses the rendered size of the content, so it is 0 by 0 before layout, and Empty
                // when the content is not a FrameworkElement.
                FrameworkElement content = Content as FrameworkElement;
                if (content != null)
                    return new Size(content.ActualWidth, content.ActualHeight);
                return Size.Empty;
            }
            set
            {
                Size innerSize = this.ContentSize;
                // Without a measurable content there is no shortfall to add.
                if (innerSize != value && !innerSize.IsEmpty)
                {
                    // The window grows or shrinks by the difference, keeping the frame around the
                    // content unchanged. For example, content of 280 by 200 and a request of 300
                    // by 250 add 20 to Width and 50 to Height.
                    Width += value.Width - innerSize.Width;
                    Height += value.Height - innerSize.Height;
                }
            }
        }

        /// <summary>
        /// 获取窗口内容到窗口边框之间的距离
        /// </summary>
        public Thickness WindowFrameThickness
        {
            get
            {
                // System frame: the border on each side plus the caption height on top, taken from
                // SystemParameters rather than measured.
                if (IsWindowStyleSystem)
                {
                    double borderWidth = SystemParameters.BorderWidth;
                    return new Thickness(borderWidth, borderWidth + SystemParameters.CaptionHeight, borderWidth, borderWidth);
                }
                else
                {
                    // Custom frame: the bounds of the window's first logical child are translated
                    // into window coordinates, and the gaps to each window side become the
                    // thickness.
                    System.Collections.IEnumerator enumerator = LogicalChildren;
                    if(enumerator.MoveNext())
                    {
                        UIElement uIElement = enumerator.Current as UIElement;
                        if (uIElement != null)
                        {
                            Point location1 = uIElement.TranslatePoint(new Point(0, 0), this);
                            Point location2 = uIElement.TranslatePoint(new Point(uIElement.RenderSize.Width, uIElement.RenderSize.Height), this);
                            // A child at (5, 30) with render size 290 by 265, in a 300 by 300
                            // window, gives a thickness of 5, 30, 5, 5.
                            return new Thickness(location1.X, location1.Y, this.ActualWidth - location2.X, this.ActualHeight - location2.Y);
                        }
                    }
                    // Having no logical child, or a child that is not a UIElement, means there is
                    // nothing to measure.
                    return new Thickness(0);
                }
            }
        }

        /// <summary>
        /// 是否允许拖动
        /// </summary>
        public bool AllowDragMove
        {
            get
            {
                return _allowDragMove;
            }
            set
            {
                // Only affects the move fallback in OnMouseLeftButtonDown; resizing from an edge
                // still works when this is false.
                _allowDragMove = value;
            }
        }

        /// <summary>
        /// 是否允许按Esc关闭窗口
        /// </summary>
        public bool CloseOnEsc
        {
            get
            {
                return _closeOnEsc;
            }
            set
            {
                // Guards against adding the Escape binding twice or removing one that was never
                // added.
                if (_closeOnEsc != value)
                {                    
                    _closeOnEsc = value;
                    if (_closeOnEsc)
                    {
                        // The binding raises ApplicationCommands.Close, which the constructor's
                        // command binding turns into Close().
                        InputBindings.Add(_escKeyBinding);
                    }
                    else
                    {
                        InputBindings.Remove(_escKeyBinding);
                    }        
                }
            }
        }

        private static void OnCornerRadiusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BaseWindow)sender).OnCornerRadiusChanged(e);
        }

        private void OnCornerRadiusChanged(DependencyPropertyChangedEventArgs e)
        {
            CornerRadius newCR = (CornerRadius)e.NewValue;
            // Equality of all four corners decides between the two region builders in
            // UpdateWindowRegion. For example, 6, 6, 6, 6 is uniform, while 6, 6, 0, 0 is not.
            m_UniformCornerRadius = newCR.TopLeft == newCR.TopRight &&
                                 newCR.TopLeft == newCR.BottomLeft &&
                                 newCR.TopLeft == newCR.BottomRight;

            UpdateWindowRegion();
        }
        #endregion

        #region Constructors

        static BaseWindow()
        {
            // Makes the window look up its default style by the BaseWindow type key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseWindow), new FrameworkPropertyMetadata(typeof(BaseWindow)));
        }

        public BaseWindow()
        {
            // Snapshots the global switch into a read-only dependency property, so it cannot be
            // changed per window from outside.
            this.ForceWindowStyleSystem = s_ForceSystemWindow;

            // Every Close command routed to this window, whether from Ctrl+F4, Escape when
            // enabled, or elsewhere, ends in Close().
            CommandBinding CloseKey = new CommandBinding(ApplicationCommands.Close, CloseCommandExecuted);                 
            this.CommandBindings.Add(CloseKey);

            // Ctrl+F4 always closes the window; Escape is added separately, and only through
            // CloseOnEsc.
            KeyGesture controlKeyF4 = new KeyGesture(Key.F4, ModifierKeys.Control);
            KeyBinding controlKeyF4Binding = new KeyBinding(ApplicationCommands.Close, controlKeyF4);
            this.InputBindings.Add(controlKeyF4Binding);
        }

        private void CloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Properties

        private string SettingsPath
        {
            get
            {
                return string.Format("{0}_{1}", GetType().Name, this.Name);
            }
        }

        private bool IsWindowStyleSystem
        {
            get
            {
                // The global switch wins over the per-window CustomWindowStyle, so a forced window
                // keeps the system frame whatever its style says.
                if (this.ForceWindowStyleSystem)
                {
                    return true;
                }

                return this.CustomWindowStyle == CustomWindowStyle.System;
            }
        }

        #endregion

        #region Public Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as cast yields null if the template has no such part or the part has another
            // type.
            m_WindowCaption = this.GetTemplateChild("PART_WindowCaption") as WindowCaption;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Only plain single clicks start a resize or move, so double-clicks and modified
            // clicks are left for other handlers.
            if (e.ClickCount == 1 && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None)
            {
                // A press on the resize band starts a native resize and is marked handled; any
                // other press may move the window instead.
                if (DragResize())
                {
                    e.Handled = true;
                }
                else
                {
                    // DragMove only works while the left button is down, hence the extra state
                    // check.
                    if ((AllowDragMove == true)&&(e.LeftButton == MouseButtonState.Pressed))
                    {
                        DragMove();
                    }
                }
            }

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The cursor is managed here only for the custom frame.
            if (!this.IsWindowStyleSystem)
            {
                BaseWindow.ResizeAction action = this.GetResizeAction();
                if (action != ResizeAction.None)
                {
                    // Opposite corners share one diagonal double-headed cursor, and opposite edges
                    // share one straight double-headed cursor.
                    switch (action)
                    {
                        case ResizeAction.NorthWest:
                        case ResizeAction.SouthEast:
                            this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                            break;
                        case ResizeAction.NorthEast:
                        case ResizeAction.SouthWest:
                            this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                            break;
                        case ResizeAction.North:
                        case ResizeAction.South:
                            this.Cursor = System.Windows.Input.Cursors.SizeNS;
                            break;
                        case ResizeAction.West:
                        case ResizeAction.East:
                            this.Cursor = System.Windows.Input.Cursors.SizeWE;
                            break;
                    }
                }
                else
                {
                    // Resets to Arrow on every move off the band, which also replaces any cursor
                    // assigned to the window itself.
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Both the clip region and the hit-test outline depend on the size, so both are
            // rebuilt after every size change.
            this.UpdateWindowRegion();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            SizeToContent sizeToContent = this.SizeToContent;
            // The base Window measurement is kept for the system frame and for manual sizing.
            if (this.IsWindowStyleSystem || sizeToContent == System.Windows.SizeToContent.Manual)
            {
                return base.MeasureOverride(availableSize);
            }
            else
            {
                Size size = new Size(0, 0);

                if (this.VisualChildrenCount > 0)
                {
                    // With SizeToContent, the window takes exactly the desired size of its first
                    // visual child, measured against the full available size.
                    UIElement child = this.GetVisualChild(0) as UIElement;
                    if (child != null)
                    {
                        child.Measure(availableSize);
                        size = child.DesiredSize;
                    }
                }

                return size;
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.IsWindowStyleSystem || this.SizeToContent == System.Windows.SizeToContent.Manual)
            {
                return base.ArrangeOverride(arrangeBounds);
            }
            else
            {
                if (this.VisualChildrenCount > 0)
                {
                    UIElement child = this.GetVisualChild(0) as UIElement;
                    if (child != null)
                    {
                        // Floors to whole units and clamps at zero; for example, bounds of 300.7
                        // by 200.2 arrange the child at 300 by 200.
                        child.Arrange(new Rect(new Size(Math.Max(0, Math.Floor(arrangeBounds.Width)), Math.Max(0, Math.Floor(arrangeBounds.Height)))));
                    }
                }

                // The window itself still reports the unfloored bounds.
                return arrangeBounds;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);

                this.m_Handle = windowInteropHelper.Handle;

                this.m_HwndSource = HwndSource.FromHwnd(this.m_Handle);
                if (this.m_HwndSource != null)
                {
                    // The hook is added for both frame styles, so OnResizing and OnResized also
                    // work with the system frame.
                    this.m_HwndSource.AddHook(WinProc);
                }

                // Everything below replaces the native style, and only for the custom frame.
                if (this.IsWindowStyleSystem)
                {
                    return;
                }

                const uint WS_CLIPSIBLINGS = 0x04000000;
                const uint WS_CLIPCHILDREN = 0x02000000;
                const uint WS_SYSMENU = 0x00080000;
                const uint WS_MAXIMIZEBOX = 0x00010000;
                const uint WS_MINIMIZEBOX = 0x00020000;

                // The new style keeps only clipping and the system menu, plus whichever buttons
                // ResizeMode allows. For example, CanMinimize gives 0x060A0000, and CanResize adds
                // 0x00010000 for 0x060B0000.
                uint style = WS_CLIPSIBLINGS | WS_CLIPCHILDREN | WS_SYSMENU;
                // NoResize is the only mode that gets no minimize bit.
                if (this.ResizeMode != ResizeMode.NoResize)
                {
                    style |= WS_MINIMIZEBOX;
                }

                // Only the two resizable modes get a maximize bit; CanMinimize does not.
                if (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    style |= WS_MAXIMIZEBOX;
                }

                // The composed flags replace the value at index -16 outright rather than being
                // or-ed into it, so any bit not listed above is cleared.
                SetWindowLong(this.m_Handle, -16, (int)style);

                // This is the first region update that can take effect, since the handle and
                // HwndSource were only captured above.
                this.UpdateWindowRegion();
            }
        }
        #endregion

        #region Win32 Helper Methods

        [DllImport("User32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("User32.DLL")]
        public static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("USER32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hDC);

        [DllImport("User32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);

        [DllImport("GDI32.dll")]
        public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("GDI32.dll")]
        public static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);

        [DllImport("GDI32.dll")]
        public static extern bool BeginPath(IntPtr hDC);

        [DllImport("GDI32.dll")]
        public static extern bool EndPath(IntPtr hDC);

        [DllImport("GDI32.dll")]
        private static extern bool AngleArc(IntPtr hdc, int X, int Y, int dwRadius, float eStartAngle, float eSweepAngle);

        [DllImport("GDI32.dll")]
        private static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        [DllImport("GDI32.dll")]
        private static extern IntPtr PathToRegion(IntPtr hdc);

        #endregion

        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int WM_SIZING = 0x0214;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        /// <summary>
        /// Matches the native layout of four ints in order, so Marshal can copy it to and from the
        /// WM_SIZING lParam.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        /// <summary>
        /// Can be called before the window has a handle: it returns early for the system frame or
        /// before the HwndSource exists, and otherwise rebuilds both the native clip region and
        /// m_ResizeGeometry from the current size.
        /// </summary>
        protected void UpdateWindowRegion()
        {
            if (this.IsWindowStyleSystem)
            {
                return;
            }

            if (this.m_HwndSource == null ||
                this.m_HwndSource.CompositionTarget == null)
            {
                return;
            }

            Point actualSize = new Point(this.ActualWidth, this.ActualHeight);
            // Region coordinates are device pixels; for example, 400 by 300 units at a scale of
            // 1.5 becomes 600 by 450 pixels.
            Point actualSizeInPixels = m_HwndSource.CompositionTarget.TransformToDevice.Transform(actualSize);
            // Radii are scaled by the horizontal factor alone.
            double scale = m_HwndSource.CompositionTarget.TransformToDevice.M11;

            CornerRadius cornerRadius = this.CornerRadius;
            // Clipping is dropped in two cases: a maximized window with NoClipOnMaximized set, or
            // four equal corners of radius 0. In both cases the hit-test outline becomes the plain
            // window rectangle.
            if ((this.m_NoClipOnMaximized == true && this.WindowState == WindowState.Maximized) || (this.m_UniformCornerRadius == true && cornerRadius.TopLeft == 0))
            {
                // A null region handle removes any clip set earlier.
                SetWindowRgn(this.m_Handle, IntPtr.Zero, true);
                this.m_ResizeGeometry = new RectangleGeometry(new Rect(0, 0, actualSize.X, actualSize.Y));
            }
            else
            {
                if (this.m_UniformCornerRadius)
                {
                    // The ellipse size is a diameter, twice the radius in pixels, so a radius of 6
                    // gives 12 x 12 at 100%. Once SetWindowRgn succeeds the system owns the
                    // region, so it is not deleted here.
                    SetWindowRgn(this.m_Handle, CreateRoundRectRgn(0, 0, (int)Math.Round(actualSizeInPixels.X), (int)Math.Round(actualSizeInPixels.Y), (2 * (int)(cornerRadius.TopLeft * scale)), (2 * (int)(cornerRadius.TopLeft * scale))), true);
                }
                else
                {
                    // The CornerRadius constructor order is top-left, top-right, bottom-right,
                    // bottom-left, so each corner keeps its own scaled radius.
                    CornerRadius radiusInPixels = new CornerRadius(cornerRadius.TopLeft * scale, cornerRadius.TopRight * scale, cornerRadius.BottomRight * scale, cornerRadius.BottomLeft * scale);
                    // Unequal corners need a path, because a single ellipse size cannot give
                    // different radii.
                    SetWindowRgn(this.m_Handle, CreateRoundedRectangleRegion((int)Math.Round(actualSizeInPixels.X), (int)Math.Round(actualSizeInPixels.Y), radiusInPixels), true);
                }

                // The hit-test outline stays in device-independent units because GetResizeAction
                // compares it with Mouse.GetPosition, which reports those units.
                this.m_ResizeGeometry = CreateRoundedRectGeometry(actualSize.X, actualSize.Y, cornerRadius);
            }
        }

        /// <summary>
        /// Builds a GDI path on the window DC, running from the top-left corner round to the
        /// bottom-left, and turns it into a region that the caller hands to SetWindowRgn; sizes and
        /// radii arrive in pixels.
        /// </summary>
        private IntPtr CreateRoundedRectangleRegion(Double inWidth, Double inHeight, CornerRadius radius)
        {
            IntPtr hdc = GetWindowDC(this.m_Handle);

            // Fractions are dropped here, so the caller passes sizes that are already rounded.
            Int32 width = (Int32)inWidth;
            Int32 height = (Int32)inHeight;

            // Start a new path otherwise funny things will happen
            BeginPath(hdc);

            // Draw the top-left corner
            int radValue = (int)radius.TopLeft;
            // AngleArc first draws a line from the current point to the start of the arc, so the
            // straight edges between corners come with each arc; a radius of 0 just draws a line
            // to the corner point.
            if (radValue != 0)
            {
                // Each arc is centred radius units in from both edges of its corner; for example,
                // a radius of 12 centres the top-left arc at (12, 12).
                AngleArc(hdc, radValue, radValue, radValue, (Single)180.0, (Single)(-90.0));
            }
            else
            {
                LineTo(hdc, 0, 0);
            }

            // Draw the top-right corner
            radValue = (int)radius.TopRight;
            if (radValue != 0)
            {
                // For a width of 600 and a radius of 12, the top-right centre is (588, 12).
                AngleArc(hdc, width - radValue, radValue, radValue, (Single)90.0, (Single)(-90.0));
            }
            else
            {
                LineTo(hdc, width, 0);
            }

            // Draw the bottom-right corner
            radValue = (int)radius.BottomRight;
            if (radValue != 0)
            {
                AngleArc(hdc, width - radValue, height - radValue, radValue, (Single)0.0, (Single)(-90.0));
            }
            else
            {
                LineTo(hdc, width, height);
            }

            // Draw the bottom-left corner
            radValue = (int)radius.BottomLeft;
            if (radValue != 0)
            {
                AngleArc(hdc, radValue, height - radValue, radValue, (Single)270.0, (Single)(-90.0));
            }
            else
            {
                LineTo(hdc, 0, height);
            }

            // Finish path
            EndPath(hdc);

            // The region is created from the finished path, and then the DC is released; the
            // region handle goes back to the caller.
            IntPtr hRgn = PathToRegion(hdc);

            ReleaseDC(this.m_Handle, hdc);

            return hRgn;
        }

        /// <summary>
        /// Traces the same outline as the GDI path, but as a WPF geometry in device-independent
        /// units, used for hit-testing rather than clipping.
        /// </summary>
        private Geometry CreateRoundedRectGeometry(double width, double height, CornerRadius radius)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                double radValue = radius.TopLeft;
                // The figure starts at (0, TopLeft) and is closed, so the final segment runs back
                // up the left edge to this point.
                ctx.BeginFigure(new Point(0, radValue), true /*is filled*/, true /*is closed*/);
                if (radValue != 0)
                {
                    // Clockwise arcs with the radius as both axes trace quarter circles; for
                    // example, a TopLeft of 6 arcs from (0, 6) to (6, 0).
                    ctx.ArcTo(new Point(radValue, 0), new Size(radValue, radValue), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                {
                    // With no radius, the start point already is the corner, so this segment has
                    // zero length.
                    ctx.LineTo(new Point(radValue, 0), true, true);
                }

                radValue = radius.TopRight;
                if (radValue != 0)
                {
                    // A straight top edge runs up to where the top-right arc begins.
                    ctx.LineTo(new Point(width - radValue, 0), true, true);
                    ctx.ArcTo(new Point(width, radValue), new Size(radValue, radValue), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                {
                    ctx.LineTo(new Point(width, 0), true, true);
                }

                radValue = radius.BottomRight;
                if (radValue != 0)
                {
                    ctx.LineTo(new Point(width, height - radValue), true, true);
                    ctx.ArcTo(new Point(width - radValue, height), new Size(radValue, radValue), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                {
                    ctx.LineTo(new Point(width, height), true, true);
                }

                radValue = radius.BottomLeft;
                if (radValue != 0)
                {
                    ctx.LineTo(new Point(radValue, height), true, true);
                    ctx.ArcTo(new Point(0, height - radValue), new Size(radValue, radValue), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                {
                    ctx.LineTo(new Point(0, height), true, true);
                }
            }
            return geometry;
        }

        /// <summary>
        /// The values match the WMSZ numbers annotated in WinProc, such as West 1, East 2, North 3
        /// and SouthEast 8, and DragResize adds them to 0xF000.
        /// </summary>
        protected enum ResizeAction
        {
            None = 0,
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        /// <summary>
        /// Starts a native resize only for the custom frame, with the left button down and the
        /// pointer over a resize zone; a true result tells the caller the press was consumed.
        /// </summary>
        public bool DragResize()
        {
            if (!this.IsWindowStyleSystem)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    ResizeAction action = this.GetResizeAction();
                    if (action != ResizeAction.None)
                    {
                        this.DragResize(action);
                        return true;
                    }
                }
            }

            return false;
        }

        protected virtual void DragResize(ResizeAction resizeAction)
        {
            // The action number selects the edge in the first message's wParam; for example,
            // SouthEast gives 0xF008.
            SendMessage(this.m_Handle, 0x112, (IntPtr)(0xF000 + (int)resizeAction), IntPtr.Zero/*not needed*/);
            SendMessage(this.m_Handle, 0x202, IntPtr.Zero, IntPtr.Zero);
        }

        protected ResizeAction GetResizeAction()
        {

            Point mousePosition = Mouse.GetPosition(this);
            // There is no zone unless the window is freely resizable (CanResizeWithGrip is
            // excluded), is not maximized, has an outline, and the pointer lies within the 8-wide
            // stroke of that outline.
            if (this.ResizeMode != ResizeMode.CanResize ||
                this.WindowState == WindowState.Maximized ||
                this.m_ResizeGeometry == null ||
                !this.m_ResizeGeometry.StrokeContains(this.m_ResizePen, mousePosition))
            {
                return ResizeAction.None;
            }

            {
                CornerRadius cornerRadius = this.CornerRadius;
                // Corner zones are squares sized by the larger of the corner radius and 8; for
                // example, a radius of 20 gives a 20 by 20 zone, and a radius of 0 gives 8 by 8.
                int radiusTopLeft = Math.Max(this.m_MinCornerResizeSize, (int)cornerRadius.TopLeft);
                int radiusTopRight = Math.Max(this.m_MinCornerResizeSize, (int)cornerRadius.TopRight);
                int radiusBottomLeft = Math.Max(this.m_MinCornerResizeSize, (int)cornerRadius.BottomLeft);
                int radiusBottomRight = Math.Max(this.m_MinCornerResizeSize, (int)cornerRadius.BottomRight);

                {
                    // Corners are tested before edges, so a point in a corner square is never
                    // reported as a plain edge. For a 300-wide window with square corners, (295,
                    // 3) is NorthEast.
                    if (mousePosition.X < radiusTopLeft && mousePosition.Y < radiusTopLeft)
                    {
                        return ResizeAction.NorthWest;
                    }
                    else if (mousePosition.X > this.ActualWidth - radiusTopRight && mousePosition.Y < radiusTopRight)
                    {
                        return ResizeAction.NorthEast;
                    }
                    else if (mousePosition.X < radiusBottomLeft && mousePosition.Y > this.ActualHeight - radiusBottomLeft)
                    {
                        return ResizeAction.SouthWest;
                    }
                    else if (mousePosition.X > this.ActualWidth - radiusBottomRight && mousePosition.Y > this.ActualHeight - radiusBottomRight)
                    {
                        return ResizeAction.SouthEast;
                    }
                    else if (mousePosition.X < this.m_ResizePen.Thickness)
                    {
                        return ResizeAction.West;
                    }
                    else if (mousePosition.X > this.ActualWidth - this.m_ResizePen.Thickness)
                    {
                        return ResizeAction.East;
                    }
                    else if (mousePosition.Y < this.m_ResizePen.Thickness)
                    {
                        return ResizeAction.North;
                    }
                    else if (mousePosition.Y > this.ActualHeight - this.m_ResizePen.Thickness)
                    {
                        return ResizeAction.South;
                    }
                }
            }

            return ResizeAction.None;
        }

        /// <summary>
        /// Called from WinProc on WM_EXITSIZEMOVE, once a move or resize loop ends; the base
        /// implementation does nothing.
        /// </summary>
        protected virtual void OnResized()
        {
        }

        /// <summary>
        /// Called on each WM_SIZING with the proposed size in device-independent units. Returning
        /// Size.Empty leaves the native rectangle alone, and any other size is applied by WinProc.
        /// bAdjustHeight tells the override which dimension to derive.
        /// </summary>
        protected virtual Size OnResizing(Size size, bool bAdjustHeight)
        {
            return Size.Empty;
        }

        /// <summary>
        /// handled is never set, so every message still goes on to normal processing; only
        /// WM_EXITSIZEMOVE and WM_SIZING are acted on here.
        /// </summary>
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr result = IntPtr.Zero;

            switch (msg)
            {
                case WM_EXITSIZEMOVE:
                    OnResized(); 
                    break;
                case WM_SIZING:
                    if (this.m_HwndSource != null)
                    {
                        // lParam points at the proposed window rectangle in device pixels, which
                        // is converted to units; for example, 600 by 450 pixels at a scale of 1.5
                        // becomes 400 by 300.
                        RECT adjustRect = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                        Point adjustSize = m_HwndSource.CompositionTarget.TransformFromDevice.Transform(new Point(adjustRect.Right - adjustRect.Left, adjustRect.Bottom - adjustRect.Top));

                        bool bAdjustHeight;
                        // Left and right drags, and all corners, ask the override to derive the
                        // height; top and bottom drags ask it to derive the width.
                        switch ((int)wParam)
                        {
                            case 1: // WMSZ_LEFT
                            case 2: // WMSZ_RIGHT
                                bAdjustHeight = true;
                                break;
                            case 3: // WMSZ_TOP
                            case 6: // WMSZ_BOTTOM
                                bAdjustHeight = false;
                                break;
                            default:
                                bAdjustHeight = true;
                                break;
                        }

                        Size adjustedSize = OnResizing(new Size(adjustSize.X, adjustSize.Y), bAdjustHeight);

                        if (!adjustedSize.IsEmpty)
                        {
                            // Converted back to pixels, x and y become the pixel amounts to remove
                            // from the width and height; a negative value grows the rectangle
                            // instead.
                            Point adjustSizeInPixels = m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(adjustedSize.Width, adjustedSize.Height));

                            int x = adjustRect.Right - adjustRect.Left - (int)adjustSizeInPixels.X;
                            int y = adjustRect.Bottom - adjustRect.Top - (int)adjustSizeInPixels.Y;
                            // Each case changes one edge. For example, dragging the right edge of
                            // a 450-pixel-tall rectangle with an answer of 250 units at scale 1.5
                            // gives 375 pixels, so y is 75 and Bottom moves up by 75.
                            switch ((int)wParam)
                            {
                                case 1: // WMSZ_LEFT
                                    adjustRect.Bottom -= y;
                                    break;
                                case 2: // WMSZ_RIGHT
                                    adjustRect.Bottom -= y;
                                    break;
                                case 3: // WMSZ_TOP
                                    adjustRect.Right -= x;
                                    break;
                                case 6: // WMSZ_BOTTOM
                                    adjustRect.Right -= x;
                                    break;
                                case 7: // WMSZ_BOTTOMLEFT
                                    adjustRect.Bottom -= y;
                                    break;
                                case 8: // WMSZ_BOTTOMRIGHT
                                    adjustRect.Bottom -= y;
                                    break;
                                case 4: // WMSZ_TOPLEFT
                                    // For the top corners the height change goes to the top edge,
                                    // which moves down by y.
                                    adjustRect.Top += y;
                                    break;
                                case 5: // WMSZ_TOPRIGHT
                                    adjustRect.Top += y;
                                    break;
                            }
                            // Writes the adjusted rectangle back into the message buffer that
                            // lParam points at.
                            Marshal.StructureToPtr(adjustRect, lParam, true);
                        }
                    }
                    break;
            }

            return result;
        }
    }
}
