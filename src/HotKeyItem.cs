/*
 * Holds one configurable hotkey as a description plus a WPF Key, and both raise change
 * notifications so bound views refresh. The static helpers first turn a Key into the numeric
 * KeyType scheme through its Win32 virtual-key code. They then turn that KeyType into a short
 * display string, and HotKeyName chains both for the current key. HotKeyValue exposes the raw Key
 * number for saving.
 */
using System.Windows.Input;

namespace MCLiveCapture
{
    public class HotKeyItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        private string _describe = string.Empty;
        private Key _hotKey = Key.None;
        /// <summary>
        /// The constructor writes the fields directly, so no change notification is raised for the
        /// initial values.
        /// </summary>
        public HotKeyItem(string describe, Key hotkey)
        {
            _describe = describe;
            _hotKey = hotkey;
        }

        //配置界面显示的是用来描述快捷键用处的字符串
        public string Describe
        {
            get
            {
                return _describe;
            }
            set
            {
                // Assigning an equal value is ignored, so repeating the same text raises no event.
                if (_describe != value)
                {
                    _describe = value;
                    OnPropertyChanged("Describe");
                }
            }
        }

        public Key HotKey
        {
            get
            {
                return _hotKey;
            }
            set
            {
                if (_hotKey != value)
                {
                    _hotKey = value;
                    OnPropertyChanged("HotKey");
                }
            }
        }

        //用于在更改快捷键后,和取消时恢复原始hotkey,因为View绑定的是HotKey这个值
        public Key OldKey { get; set; }

        //返回数据时保存用
        public int HotKeyValue
        {
            get
            {
                // This is the WPF Key enum number, not the KeyType value that GetNumByKey
                // produces, so a saved number must be read back as a Key.
                return (int)HotKey;
            }
        }

        public string HotKeyName
        {
            get
            {
                // Computed on every read from the current key; the HotKey setter notifies only
                // "HotKey", so a binding on this property gets no change event of its own.
                return GetHotKeyName(_hotKey);
            }
        }

        //将微软的Key枚举类型转化为前端通用的KeyType        
        public static KeyType GetNumByKey(Key key)
        {
            // The ranges below compare the virtual-key code rather than the Key value, and a code
            // that no range or case matches yields KeyType.None.
            int keyValue = KeyInterop.VirtualKeyFromKey(key);
            // Letters map from 29 upward: 'C' is two past 'A', giving 31.
            if (keyValue >= 'A' && keyValue <= 'Z')
                return (KeyType)(29 + keyValue - 'A');

            // Top-row digits map to 1 through 10: '0' gives 1 and '9' gives 10.
            if (keyValue >= '0' && keyValue <= '9')
                return (KeyType)(1 + keyValue - '0');

            // This range uses the same base as the digits, so code 0x60 also gives 1, and the 28
            // codes up to 0x7B give 1 through 28, stopping just below the letters at 29.
            if (keyValue >= 0x60 && keyValue <= 0x7B)
                return (KeyType)(1 + keyValue - 0x60);

            // Space through 0x2F maps from 64 upward, so space gives 64 and 0x2F gives 79.
            if (keyValue >= ' ' && keyValue <= 0x2F)
                return (KeyType)(64 + keyValue - ' ');

            switch (keyValue)
            {
                case 0x08:
                    return KeyType.Backspace;
                case 0x09:
                    return KeyType.Tab;
                case 0x0C:
                    return KeyType.Clear;
                case 0x0D:
                    return KeyType.Enter;
                case 0x10:
                    return KeyType.Shift;
                case 0x11:
                    return KeyType.Ctrl;
                case 0x12:
                    return KeyType.Alt;
                case 0x13:
                    return KeyType.Pause;
                case 0x14:
                    return KeyType.CapsLock;
                case 0x1B:
                    return KeyType.Esc;
                case 0xBA:
                    return KeyType.Semicolon;
                case 0xBB:
                    return KeyType.Plus;
                case 0xBC:
                    return KeyType.Comma;
                case 0xBD:
                    return KeyType.NumMinus;
                case 0xBE:
                    return KeyType.Point;
                case 0xBF:
                    return KeyType.Slash;
                case 0xC0:
                    return KeyType.Wave;
                case 0xDB:
                    return KeyType.LeftBrackets;
                case 0xDC:
                    return KeyType.AntiSlash;
                case 0xDD:
                    return KeyType.RightBrackets;
                case 0xDE:
                    return KeyType.Quotation;
                // These six codes each repeat Shift, Ctrl or Alt, so several virtual-key codes
                // collapse into one KeyType and cannot be told apart afterwards.
                case 0xA0:
                    return KeyType.Shift;
                case 0xA1:
                    return KeyType.Shift;
                case 0xA2:
                    return KeyType.Ctrl;
                case 0xA3:
                    return KeyType.Ctrl;
                case 0xA4:
                    return KeyType.Alt;
                case 0xA5:
                    return KeyType.Alt;
                default:
                    return KeyType.None;
            }
        }

        public static string GetHotKeyName(Key key)
        {
            KeyType type = GetNumByKey(key);
            // Named cases give symbols or spaced words, and None gives an empty string; every
            // other KeyType falls through to its enum name.
            switch (type)
            {
                case KeyType.None:
                    return string.Empty;
                case KeyType.N1:
                    return "1";
                case KeyType.N2:
                    return "2";
                case KeyType.N3:
                    return "3";
                case KeyType.N4:
                    return "4";
                case KeyType.N5:
                    return "5";
                case KeyType.N6:
                    return "6";
                case KeyType.N7:
                    return "7";
                case KeyType.N8:
                    return "8";
                case KeyType.N9:
                    return "9";
                case KeyType.N0:
                    return "0";
                case KeyType.Multi:
                    return "*";
                case KeyType.Plus:
                    return "+";
                case KeyType.NumMinus:
                    return "-";
                case KeyType.Point:
                    return ".";
                case KeyType.Slash:
                    return "/";
                case KeyType.CapsLock:
                    return "Caps Lock";
                case KeyType.PageUp:
                    return "Page Up";
                case KeyType.PageDown:
                    return "Page Down";
                case KeyType.Semicolon:
                    return ";";
                case KeyType.Wave:
                    return "~";
                case KeyType.LeftBrackets:
                    return "[";
                case KeyType.RightBrackets:
                    return "]";
                case KeyType.AntiSlash:
                    return "\\";
                case KeyType.Quotation:
                    return "'";
                case KeyType.Comma:
                    return ",";
            }

            // A letter key, for example, has no case above, so its text is whatever its KeyType
            // member is named.
            return type.ToString();
        }
    }
}
