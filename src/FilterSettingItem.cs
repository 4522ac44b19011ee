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

        public void SetButtonHover()
        {
            IsButtonHover = true;
        }

        public void SetButtonDefault()
        {
            IsButtonHover = false;
        }
    }
}
