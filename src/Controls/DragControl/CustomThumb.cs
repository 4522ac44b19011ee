/*
 * A WPF Thumb that also holds a DragDirection and an Image, and raises PropertyChanged only when
 * the Image is replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MCLiveCapture.Controls.DragControl
{
    public class CustomThumb : Thumb,System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Plain auto-property that raises no PropertyChanged, so bindings do not see later
        /// changes.
        /// </summary>
        public DragDirection DragDirection { get; set; }
        ImageSource _image;
        public ImageSource Image
        {
            get { return _image; }
            set
            {
                // Assigning the current image again raises no event.
                if (value != _image)
                {
                    this._image = value;
                    this.OnPropertyChanged("Image");
                }
            }
        }
    }
}
