/*
 * Runs a dialog where a PNG is chosen and shown as a movable, resizable overlay on a canvas, and
 * its placement is turned into coordinates relative to the nearest face landmark. The constructor
 * loads landmark points from ARFacePoint.xml into a static list shared by all instances, and it
 * keeps Topmost in step with the settings singleton. Picking a file sets FilePath, which loads the
 * image, fits the overlay to its aspect ratio through ResizeImage and raises the image-changed
 * event. Dragging the thumbs updates CanvasLeft, CanvasTop and the overlay size. OK or Export then
 * runs CalculateLandmark to fill FacePosition and the Record properties before closing the dialog
 * with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace MCLiveCapture
{
    /// <summary>
    /// ImportFilterDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ImportFilterDialog : Controls.CustomWindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every dialog instance; LoadARFaceIni refills it and CalculateLandmark searches
        /// it.
        /// </summary>
        private static readonly List<FaceInfoPoint> FaceInfoPoints = new List<FaceInfoPoint>();
        /// <summary>
        /// These two corners set the scale for the recorded values: widthRange = 302.087891 -
        /// 155.832962 = 146.254929 and heightRange = 347.217712 - 176.720947 = 170.496765, which
        /// CalculateLandmark uses as divisors.
        /// </summary>
        private static readonly Point LeftUpCornerPoint = new Point(155.832962, 176.720947);
        private static readonly Point RightBottomCornerPoint = new Point(302.087891, 347.217712);

        /// <summary>
        /// Lower bounds that apply both when ResizeImage fits a new image and when a resize thumb
        /// is dragged.
        /// </summary>
        private static readonly int DragImageMinWidth = 20;
        private static readonly int DragImageMinHeight = 20;
        /// <summary>
        /// The starting box for ResizeImage, before one side is shrunk to match the image's aspect
        /// ratio.
        /// </summary>
        private static readonly int DragImageInitWidth = 100;
        private static readonly int DragImageInitHeight = 100;
        /// <summary>
        /// These backing fields are public, so writing them directly skips change notification and,
        /// for _filePath, the image load done by the FilePath setter.
        /// </summary>
        public string _filePath;
        public double _canvasTop;
        public double _canvasLeft;
        /// <summary>
        /// One landmark: its coordinate in canvas space and the Index read from the XML, which
        /// CalculateLandmark copies to FacePosition.
        /// </summary>
        public class FaceInfoPoint
        {
            public Point FacePoint { get; set; }
            public int Position { get; set; }
            public FaceInfoPoint()
            {
            }
            public FaceInfoPoint(Point point, int pos)
            {
                FacePoint = point;
                Position = pos;
            }

            public FaceInfoPoint(double x, double y, int pos)
            {
                FacePoint = new Point(x, y);
                Position = pos;
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so that bindings to Image, CanvasTop and CanvasLeft refresh.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private System.Windows.Media.ImageSource _image = null;
        public ImportFilterDialog()
        {
            // The fields are set directly, before InitializeComponent, so the overlay starts at
            // (50, 50) without raising PropertyChanged.
            this._canvasTop = 50.0;
            this._canvasLeft = 50.0;
            InitializeComponent();
            // Reloads the static landmark list each time a dialog is built.
            LoadARFaceIni();

            Topmost = Settings.Instance.IsStayOnTop;
            Settings.Instance.PropertyChanged += Instance_PropertyChanged;
            // Unsubscribing on close keeps the static settings instance from holding a reference
            // to this window after it is gone.
            Closed += (s, e) => Settings.Instance.PropertyChanged -= Instance_PropertyChanged;

        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsStayOnTop")
            {
                RefreshTopmost();
            }
        }

        private void RefreshTopmost()
        {
            Topmost = Settings.Instance.IsStayOnTop;
        }


        /// <summary>
        /// Carries the newly loaded image to ImageSourceChanged subscribers; it is read-only once
        /// built.
        /// </summary>
        public class ImageSourceChangedEventArgs
        {
            private ImageSource _image;
            public ImageSourceChangedEventArgs(ImageSource image)
            {
                _image = image;
            }

            public ImageSource Image
            {
                get { return _image; }
            }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return _image; }
            set
            {
                // Compares by reference, so assigning the same ImageSource object again raises no
                // notification.
                if (object.ReferenceEquals(_image, value) != true)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                if (value != _filePath)
                {
                    _filePath = value;
                    // The path must be absolute or the Uri constructor throws. Image is set before
                    // ResizeImage because that method reads the image's width and height.
                    this.Image = new System.Windows.Media.ImageSourceConverter().ConvertFromString(new Uri(this._filePath, UriKind.Absolute).AbsoluteUri) as System.Windows.Media.ImageSource;
                    this.ResizeImage();
                    this.ImageSourceChanged(new ImageSourceChangedEventArgs(this.Image));
                }
            }
        }

        public double CanvasTop
        {
            get
            {
                return this._canvasTop;
            }
            set
            {
                if (this._canvasTop != value)
                {
                    this._canvasTop = value;
                    this.OnPropertyChanged("CanvasTop");
                }

            }
        }

        public double CanvasLeft
        {
            get
            {
                return this._canvasLeft;
            }
            set
            {
                if (this._canvasLeft != value)
                {
                    this._canvasLeft = value;
                    this.OnPropertyChanged("CanvasLeft");
                }
            }
        }


        /// <summary>
        /// Read from the settings on every access; no change notification is raised for it.
        /// </summary>
        public bool IsSuperMode => Settings.Instance.StartType == StartType.SuperMode;



        /// <summary>
        /// Output values, written only by CalculateLandmark when OK or Export is pressed.
        /// </summary>
        public int FacePosition { get; set; }
        public double RecordPositionX { get; set; }
        public double RecordPositionY { get; set; }
        public double RecordWidth { get; set; }
        public double RecordHeight { get; set; }
        private void LoadARFaceIni()
        {
            // The XML is looked up in the application's base directory. If it is absent, the
            // method returns before clearing, so any points already loaded stay.
            string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ARFacePoint.xml");

            if (!File.Exists(iniPath))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(iniPath);
                var nodeList = doc.GetElementsByTagName("Point");
                // Numbers are parsed with en-US rules, so a dot is the decimal separator whatever
                // the user's locale.
                var invariantCulture = new CultureInfo("en-us");
                // Clearing first stops repeated loads from duplicating points in the shared list.
                FaceInfoPoints.Clear();
                foreach (XmlNode node in nodeList)
                {
                    // A missing attribute or a malformed number throws; the catch then ends the
                    // load, and the points added before the bad node are kept.
                    var type = int.Parse(node.Attributes.GetNamedItem("Type")?.InnerText, invariantCulture);
                    // Only points whose Type is 1 are used as landmarks.
                    if (type != 1)
                        continue;
                    var x = double.Parse(node.Attributes.GetNamedItem("PositionX")?.InnerText, invariantCulture);
                    var y = double.Parse(node.Attributes.GetNamedItem("PositionY")?.InnerText, invariantCulture);
                    var index = int.Parse(node.Attributes.GetNamedItem("Index")?.InnerText, invariantCulture);
                    FaceInfoPoint ponit = new FaceInfoPoint(x, y, index);
                    FaceInfoPoints.Add(ponit);
                }
            }
            catch (Exception)
            {

            }
        }
        private void PART_ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void PART_ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            this.DialogResult = false;
        }

        private void BroserButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms dialog, disposed by the using block and limited to .png
            // files.
            using (var dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Filter = "Png files (*.png)|*.png";

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (dialog.FileName != this.FilePath)
                    {
                        this.FilePath = dialog.FileName;
                    }
                }
            }
        }

        private void CalculateLandmark()
        {
            // The overlay's centre, not its top-left corner, is matched to a landmark. The points
            // come from the ARFacePoint.xml shipped beside the program.
            Point imageCenterPoint = new Point(CanvasLeft + DragImage.Width / 2, CanvasTop + DragImage.Height / 2);
            // The divisors are fixed, so recorded values are independent of the canvas size.
            double widthRange = RightBottomCornerPoint.X - LeftUpCornerPoint.X;
            double heightRange = RightBottomCornerPoint.Y - LeftUpCornerPoint.Y;
            FaceInfoPoint facePoint;
            double minLength = double.MaxValue;
            // Without landmarks the placement is measured from a default point at the origin.
            facePoint = FaceInfoPoints.Count > 0 ? FaceInfoPoints[0] : new FaceInfoPoint();
            // A linear search for the landmark with the smallest straight-line distance to the
            // overlay centre. On a tie the earlier point wins, because the test is strict.
            for (int i = 0; i < FaceInfoPoints.Count; ++i)
            {
                var length = (Point.Subtract(FaceInfoPoints[i].FacePoint, imageCenterPoint)).Length;
                if (length < minLength)
                {
                    minLength = length;
                    facePoint = FaceInfoPoints[i];
                }
            }

            FacePosition = facePoint.Position;
            // Offsets and size are divided by the fixed ranges. Example: a centre at (200, 250), a
            // nearest point at (180, 240) and a 100 by 100 overlay give X = 20 / 146.254929 ≈
            // 0.137, Y = 10 / 170.496765 ≈ 0.059, width ≈ 0.684 and height ≈ 0.587.
            RecordPositionX = (imageCenterPoint.X - facePoint.FacePoint.X) / widthRange;
            RecordPositionY = (imageCenterPoint.Y - facePoint.FacePoint.Y) / heightRange;
            RecordWidth = DragImage.Width / widthRange;
            RecordHeight = DragImage.Height / heightRange;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // CalculateLandmark must run before DialogResult is set, because setting it closes the
            // dialog.
            this.CalculateLandmark();
            this.DialogResult = true;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            this.CalculateLandmark();
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Fits the overlay to the image's aspect ratio within a 100 by 100 box and raises the
        /// short side to 20 if needed. It then moves the overlay back inside OriginalImage.
        /// </summary>
        private void ResizeImage()
        {
            double dragImageWidth = DragImageInitWidth;
            double dragImageHeight = DragImageInitHeight;

            // Example: a 400 by 100 image gives 100 by 25. A 1000 by 100 image first gives a
            // height of 10, which is raised to 20 with width 20 * 1000 / 100 = 200, then capped at
            // the canvas width. A square image keeps 100 by 100.
            if (Image.Width > Image.Height)
            {
                dragImageHeight = dragImageWidth * Image.Height / Image.Width;
                if (dragImageHeight < DragImageMinHeight)
                {
                    dragImageHeight = DragImageMinHeight;
                    dragImageWidth = DragImageMinHeight * Image.Width / Image.Height;
                    if (dragImageWidth > OriginalImage.Width)
                    {
                        dragImageWidth = OriginalImage.Width;
                    }
                }
            }
            else if (Image.Width < Image.Height)
            {
                dragImageWidth = dragImageHeight * Image.Width / Image.Height;
                if (dragImageWidth < DragImageMinWidth)
                {
                    dragImageWidth = DragImageMinWidth;
                    dragImageHeight = DragImageMinWidth * Image.Height / Image.Width;
                    if (dragImageHeight > OriginalImage.Height)
                    {
                        dragImageHeight = OriginalImage.Height;
                    }
                }
            }

            // Shifts the overlay instead of shrinking it: CanvasTop 50, height 100 and canvas
            // height 120 give CanvasTop 50 - 30 = 20.
            if (CanvasTop + dragImageHeight > OriginalImage.Height)
            {
                CanvasTop -= CanvasTop + dragImageHeight - OriginalImage.Height;
            }

            if (CanvasLeft + dragImageWidth > OriginalImage.Width)
            {
                CanvasLeft -= CanvasLeft + dragImageWidth - OriginalImage.Width;
            }

            // The size is applied only after the position has been corrected for it.
            DragImage.Width = dragImageWidth;
            DragImage.Height = dragImageHeight;

        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by dragging this grid. It needs the left button
            // held down, which this handler's event ensures.
            this.DragMove();
        }

        /// <summary>
        /// Keeps DragImage inside the canvas and no smaller than the minimum size.
        /// </summary>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Each thumb reports its direction: Move shifts the whole overlay, and the other
            // directions move one or two edges.
            Controls.DragDirection direction = ((Controls.DragControl.CustomThumb)sender).DragDirection;
            if (direction == Controls.DragDirection.Move)
            {
                // Clamps the position to the range from 0 to the canvas size minus the overlay
                // size, so no part leaves the canvas.
                CanvasLeft = Math.Max(0, Math.Min(CanvasLeft + e.HorizontalChange, OriginalImage.Width - DragImage.Width));
                CanvasTop = Math.Max(0, Math.Min(CanvasTop + e.VerticalChange, OriginalImage.Height - DragImage.Height));
                return;
            }

            // The code works on edges rather than on position and size, so moving one edge leaves
            // the opposite edge fixed.
            double left = CanvasLeft;
            double top = CanvasTop;
            double right = left + DragImage.Width;
            double bottom = top + DragImage.Height;
            if (direction == Controls.DragDirection.Left || direction == Controls.DragDirection.TopLeft || direction == Controls.DragDirection.BottomLeft)
            {
                // The left edge stays at least the minimum width from the right edge: with left
                // 100, right 150 and a change of +40, min(140, 130) = 130, leaving a width of 20.
                left = Math.Max(0, Math.Min(left + e.HorizontalChange, right - DragImageMinWidth));
            }
            if (direction == Controls.DragDirection.Right || direction == Controls.DragDirection.TopRight || direction == Controls.DragDirection.BottomRight)
            {
                // The right edge stays within the canvas and at least the minimum width past the
                // left edge.
                right = Math.Min(OriginalImage.Width, Math.Max(right + e.HorizontalChange, left + DragImageMinWidth));
            }
            if (direction == Controls.DragDirection.Top || direction == Controls.DragDirection.TopLeft || direction == Controls.DragDirection.TopRight)
            {
                // The top and bottom edges follow the same rules, using heights.
                top = Math.Max(0, Math.Min(top + e.VerticalChange, bottom - DragImageMinHeight));
            }
            if (direction == Controls.DragDirection.Bottom || direction == Controls.DragDirection.BottomLeft || direction == Controls.DragDirection.BottomRight)
            {
                bottom = Math.Min(OriginalImage.Height, Math.Max(bottom + e.VerticalChange, top + DragImageMinHeight));
            }
            // The edges are written back as a position plus a size; corner directions have already
            // set both axes above.
            CanvasLeft = left;
            CanvasTop = top;
            DragImage.Width = right - left;
            DragImage.Height = bottom - top;
        }

        public delegate void ImageSourceChangedEventHandler(ImageSourceChangedEventArgs imageSourceChangedEventArgs);
        /// <summary>
        /// A private backing event; the public event only forwards add and remove to it.
        /// </summary>
        private event ImageSourceChangedEventHandler _onImageSourceChangedEventHandler;
        public event ImageSourceChangedEventHandler OnImageSourceChangedEventHandler
        {
            add { _onImageSourceChangedEventHandler += value; }
            remove { _onImageSourceChangedEventHandler -= value; }
        }

        public void ImageSourceChanged(ImageSourceChangedEventArgs imageSourceChangedEventArgs)
        {
            // The null-conditional call makes raising with no subscribers do nothing; handlers run
            // synchronously on the caller's thread.
            _onImageSourceChangedEventHandler?.Invoke(imageSourceChangedEventArgs);

        }
    }
}
