using System;
using System.ComponentModel;

namespace MCLiveCapture
{
    /// <summary>
    /// Sticker categories; a sticker may carry several. All (no bit) is the unfiltered view. The
    /// names are written to and parsed back from the sticker library file.
    /// </summary>
    [Flags]
    public enum ARStickersCategories
    {
        All = 0,
        MyFavorites = 1,
        Accessories = 2,
        Animals = 4,
        Glasses = 8,
        Hats = 16,
        Mouth = 32
    }

    /// <summary>
    /// One sticker in the AR Stickers list: the view-model of a library FilterItem.
    /// </summary>
    class FilterSettingItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected bool _isImportButton = false;
        string _filePath = string.Empty;
        string _displayName = string.Empty;
        int _facePosition = 0;
        double _recordPositionX = 0;
        double _recordPositionY = 0;
        double _recordWidth = 0;
        double _recordHeight = 0;
        ARStickersCategories _categories = ARStickersCategories.All;
        bool _isSampleFilter = false;

        /// <summary>
        /// A sticker from the PNG at filePath, shown as name until DisplayName is set.
        /// </summary>
        public FilterSettingItem(string filePath, string name)
        {
            _filePath = filePath;
            _displayName = name;
        }

        /// <summary>
        /// The sticker's PNG; it identifies the sticker.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
        }

        /// <summary>
        /// The text shown on the sticker's tile.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The face landmark the sticker is placed on.
        /// </summary>
        public int FacePosition
        {
            get { return _facePosition; }
            set
            {
                if (_facePosition != value)
                {
                    _facePosition = value;
                    OnPropertyChanged("FacePosition");
                }
            }
        }

        /// <summary>
        /// Left of the sticker relative to its face landmark.
        /// </summary>
        public double RecordPositionX
        {
            get { return _recordPositionX; }
            set
            {
                if (_recordPositionX != value)
                {
                    _recordPositionX = value;
                    OnPropertyChanged("RecordPositionX");
                }
            }
        }

        /// <summary>
        /// Top of the sticker relative to its face landmark.
        /// </summary>
        public double RecordPositionY
        {
            get { return _recordPositionY; }
            set
            {
                if (_recordPositionY != value)
                {
                    _recordPositionY = value;
                    OnPropertyChanged("RecordPositionY");
                }
            }
        }

        /// <summary>
        /// Width of the sticker on the face.
        /// </summary>
        public double RecordWidth
        {
            get { return _recordWidth; }
            set
            {
                if (_recordWidth != value)
                {
                    _recordWidth = value;
                    OnPropertyChanged("RecordWidth");
                }
            }
        }

        /// <summary>
        /// Height of the sticker on the face.
        /// </summary>
        public double RecordHeight
        {
            get { return _recordHeight; }
            set
            {
                if (_recordHeight != value)
                {
                    _recordHeight = value;
                    OnPropertyChanged("RecordHeight");
                }
            }
        }

        /// <summary>
        /// The categories the sticker is listed under.
        /// </summary>
        public ARStickersCategories Categories
        {
            get { return _categories; }
            set
            {
                if (_categories != value)
                {
                    _categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        /// <summary>
        /// True for a sticker shipped with the program or a pack, false for one the user imported.
        /// </summary>
        public bool IsSampleFilter
        {
            get { return _isSampleFilter; }
            set
            {
                if (_isSampleFilter != value)
                {
                    _isSampleFilter = value;
                    OnPropertyChanged("IsSampleFilter");
                }
            }
        }

        /// <summary>
        /// True for the "import a sticker" tile.
        /// </summary>
        public bool IsImportButton
        {
            get { return _isImportButton; }
        }
    }

    /// <summary>
    /// The "import a sticker" tile at the front of the sticker list.
    /// </summary>
    class AddFilterSettingItem : FilterSettingItem
    {
        bool _isButtonHover = false;

        public AddFilterSettingItem()
            : base(string.Empty, "+")
        {
            _isImportButton = true;
        }

        /// <summary>
        /// True while the mouse is over the tile.
        /// </summary>
        public bool IsButtonHover
        {
            get { return _isButtonHover; }
            set
            {
                if (_isButtonHover != value)
                {
                    _isButtonHover = value;
                    OnPropertyChanged("IsButtonHover");
                }
            }
        }

        /// <summary>
        /// Shows the tile in its hover look.
        /// </summary>
        public void SetButtonHover()
        {
            IsButtonHover = true;
        }

        /// <summary>
        /// Shows the tile in its normal look.
        /// </summary>
        public void SetButtonDefault()
        {
            IsButtonHover = false;
        }
    }
}
