/*
 * Holds the view models for rows of a settings panel: a base class with a name, an untyped default
 * value and the PropertyChanged event, and subclasses for a text field, a drop-down list, a slider
 * with an Auto button, a latency drop-down and a check box. Each notifying setter first compares
 * the new value with the stored one and raises PropertyChanged only when they differ, so assigning
 * the same value again is silent. Outside code can also raise the event with any name through
 * Notify, which shares the same event with the property setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MCLiveCapture;
using Microsoft.Win32;

namespace MCLiveCapture
{
    /// <summary>
    /// Base for every setting row; subclasses call OnPropertyChanged from their setters with the
    /// property's own name.
    /// </summary>
    class SettingItemBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 当用户调用该方法时，则会调用WPF的属性改变事件。
        /// </summary>
        /// <param name="propName">属性名。</param>
        protected void OnPropertyChanged(string propName)
        {
            // The null check skips raising when nothing has subscribed; invoking a null event
            // would throw NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Name and CustomizedControlType are changed through setters that store the value without
        /// raising PropertyChanged.
        /// </summary>
        string _customizedControlType = string.Empty;
        string _name = string.Empty;
        #endregion

        /// <summary>
        /// Untyped so each subclass can keep its own kind of default; TitleSliderSettingItem stores
        /// an int here and reads it back by unboxing.
        /// </summary>
        object _defaultValue = null;

        /// <summary>
        /// 初始化设置项对象.
        /// </summary>
        public SettingItemBase(string name)
        {
            _name = name;
        }

        /// <summary>
        /// 设置的更新
        /// </summary>
        /// <param name="value"></param>
        public void Notify(string value)
        {


            // The argument is passed on unchanged as the property name, so subscribers may receive
            // a name that matches no property and acts as a plain signal.
            OnPropertyChanged(value);

        }


        /// <summary>
        /// 自定义控件的类型
        /// </summary>
        public String CustomizedControlType
        {
            get { return _customizedControlType; }
            set
            {
                if (_customizedControlType != value)
                {
                    _customizedControlType = value;
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
            }
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public object DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // The != operator on object compares references here, so two boxed ints of equal
                // value count as different and still raise the event.
                if (_defaultValue != value)
                {
                    _defaultValue = value;
                    OnPropertyChanged("DefaultValue");
                }
            }
        }
    }
    /// <summary>
    /// Text row whose new value can be vetted by a callback before it is stored.
    /// </summary>
    class TextSettingItem : SettingItemBase
    {
        /// <summary>
        /// Receives the item, the stored text and the proposed text, and returns the text to keep.
        /// </summary>
        public delegate string ConfirmTextValueChangeHandler(object sender, string oldValue, string newValue);
        public ConfirmTextValueChangeHandler ConfirmTextValueChangeCallBack;
        string _title = string.Empty;
        string _textValue = string.Empty;
        double _headerWidth = 102;

        /// <summary>
        /// Read-only by default, both here and through the constructor's optional parameter.
        /// </summary>
        bool _isReadOnly = true;
        /// <summary>
        /// The constructor never sets this, so every new item starts with it true.
        /// </summary>
        bool _isTextBox = true;
        public TextSettingItem(string name, string title, string textvalue, double headWidth, bool isReadOnly = true)
            : base(name)
        {
            _title = title;
            _textValue = textvalue;
            _headerWidth = headWidth;
            _isReadOnly = isReadOnly;
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string TextValue
        {

            get { return _textValue; }
            set
            {
                if (_textValue != value)
                {
                    if (ConfirmTextValueChangeCallBack != null)
                    {
                        // The callback's return value is what gets stored, so it can accept, alter
                        // or reject the edit; for example, returning oldValue keeps the old text.
                        _textValue = this.ConfirmTextValueChangeCallBack(this, this._textValue, value);
                    }
                    else
                    {
                        _textValue = value;
                    }
                    // Raised even when the callback kept the old text, so a bound view is told to
                    // show the stored text again rather than the rejected edit.
                    OnPropertyChanged("TextValue");
                }
            }
        }
        public double HeaderWidth
        {
            get { return _headerWidth; }
            set
            {
                if (_headerWidth != value)
                {
                    _headerWidth = value;
                    OnPropertyChanged("HeaderWidth");
                }
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        public bool IsTextBox
        {
            get { return _isTextBox; }
            set
            {
                if (_isTextBox != value)
                {
                    _isTextBox = value;
                    OnPropertyChanged("IsTextBox");
                }
            }
        }
    }

    /// <summary>
    /// Drop-down row with an optional trailing area whose widths, visibility and button text are
    /// set after construction.
    /// </summary>
    class ComboSettingItem : SettingItemBase
    {
        string _title = string.Empty;
        List<string> _items = new List<string>();
        /// <summary>
        /// Stays -1 until the constructor stores the caller's index; that index is not checked
        /// against the list's length.
        /// </summary>
        int _selectIndex = -1;
        bool _isEnabled = true;
        double _headerWidth = 102;
        double _endWidth = 0;
        double _endWidth2 = 0;
        /// <summary>
        /// The trailing area starts collapsed, with zero widths and empty button text.
        /// </summary>
        Visibility _endVis = Visibility.Collapsed;
        string _buttonContent = string.Empty;

        public ComboSettingItem(string name, string title, List<string> items, int selectIndex, double headWidth, bool isEnabled = true)
            : base(name)
        {
            _title = title;
            // Copies the caller's list, so later changes to that list do not reach this item; a
            // null list throws ArgumentNullException.
            _items = new List<string>(items);
            _selectIndex = selectIndex;
            _headerWidth = headWidth;
            _isEnabled = isEnabled;

        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// Typed as object, but the setter only takes a List&lt;string&gt;.
        /// </summary>
        public object Items
        {
            get { return _items; }
            set
            {
                // A value that is not a List<string>, including null, is ignored; an accepted list
                // is stored by reference, not copied as in the constructor.
                if ((value is List<string>) && (_items != value))
                {
                    _items = value as List<string>;
                    OnPropertyChanged("Items");
                }
            }
        }

        public int SelectIndex
        {
            get { return _selectIndex; }
            set
            {
                if (_selectIndex != value)
                {
                    _selectIndex = value;
                    OnPropertyChanged("SelectIndex");
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public double HeaderWidth
        {
            get { return _headerWidth; }
            set
            {
                if (_headerWidth != value)
                {
                    _headerWidth = value;
                    OnPropertyChanged("HeaderWidth");
                }
            }
        }

        public double EndWidth
        {
            get { return _endWidth; }
            set
            {
                if (_endWidth != value)
                {
                    _endWidth = value;
                    OnPropertyChanged("EndWidth");
                }
            }
        }
        public double EndWidth2
        {
            get { return _endWidth2; }
            set
            {
                if (_endWidth2 != value)
                {
                    _endWidth2 = value;
                    OnPropertyChanged("EndWidth2");
                }
            }
        }

        public Visibility EndVis
        {
            get { return _endVis; }
            set
            {
                if (_endVis != value)
                {
                    _endVis = value;
                    OnPropertyChanged("EndVis");
                }
            }
        }

        public string ButtonContent
        {
            get { return _buttonContent; }
            set
            {
                if (_buttonContent != value)
                {
                    _buttonContent = value;
                    OnPropertyChanged("ButtonContent");
                }
            }
        }
    }

    /// <summary>
    /// Image control (brightness, zoom, ...) shown as a slider with an Auto button.
    /// </summary>
    class TitleSliderSettingItem : SettingItemBase
    {
        int _curValue = 0;
        /// <summary>
        /// Holds 1 or 2 as described on AutoButtonState, and starts as manual.
        /// </summary>
        int _autoButtonState = 1;
        bool _canAuto = false;
        bool _canDrag = true;
        bool _dragEnable = true;

        public TitleSliderSettingItem(string name, int curValue, int defaultValue, bool canAuto, bool canDrag, bool isAuto)
            : base(name)
        {
            _curValue = curValue;
            base.DefaultValue = defaultValue;
            _canAuto = canAuto;
            _canDrag = canDrag;
            // Example: canDrag true and isAuto true give state 2 and DragEnable false; canDrag
            // true and isAuto false give state 1 and DragEnable true.
            _autoButtonState = isAuto ? 2 : 1;
            _dragEnable = canDrag && !isAuto;
        }

        /// <summary>
        /// Hides the base property with a read-only int view; the cast unboxes the int stored by
        /// the constructor and throws InvalidCastException if the base property has since been
        /// given a non-int.
        /// </summary>
        public new int DefaultValue
        {
            get { return (int)base.DefaultValue; }
        }

        public int CurValue
        {
            get { return _curValue; }
            set
            {
                if (_curValue != value)
                {
                    _curValue = value;
                    OnPropertyChanged("CurValue");
                }
            }
        }

        /// <summary>
        /// 1: manual, 2: auto.
        /// </summary>
        public int AutoButtonState
        {
            get { return _autoButtonState; }
            set
            {
                if (_autoButtonState != value)
                {
                    // Changing the state later does not recompute DragEnable; that flag changes
                    // only through its own setter.
                    _autoButtonState = value;
                    OnPropertyChanged("AutoButtonState");
                }
            }
        }

        /// <summary>
        /// CanAuto and CanDrag are fixed at construction and have no setters.
        /// </summary>
        public bool CanAuto
        {
            get { return _canAuto; }
        }

        /// <summary>
        /// Whether the control can be set by hand.
        /// </summary>
        public bool CanDrag
        {
            get { return _canDrag; }
        }

        public bool DragEnable
        {
            get { return _dragEnable; }
            set
            {
                if (_dragEnable != value)
                {
                    _dragEnable = value;
                    OnPropertyChanged("DragEnable");
                }
            }
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so values assigned after a view binds to
        /// the item are not announced.
        /// </summary>
        public object Title { get; set; }

        public double HeaderWidth { get; set; }

        public int Min { get; set; }

        public int Max { get; set; }

        public int Step { get; set; }

        public Visibility AutoVis { get; set; }
    }

    /// <summary>
    /// Video latency choice; its Detect button reports "DetectButtonClicked" through Notify.
    /// </summary>
    class LatencyItem : ComboSettingItem
    {
        /// <summary>
        /// Passes no isEnabled argument, so the drop-down always starts enabled.
        /// </summary>
        public LatencyItem(string name, string title, List<string> items, int selectIndex, double headWidth)
            : base(name, title, items, selectIndex, headWidth)
        {
        }
    }

    /// <summary>
    /// On/off setting shown as a check box, such as mouse click animation.
    /// </summary>
    class NormalCheckBoxItem : SettingItemBase
    {
        bool _isChecked = false;

        public NormalCheckBoxItem(string name, bool isChecked)
            : base(name)
        {
            // Later changes go through IsChecked, which raises PropertyChanged only when the value
            // flips.
            _isChecked = isChecked;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
    }

}
