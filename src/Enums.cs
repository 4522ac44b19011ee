namespace MCLiveCapture
{
    /// <summary>
    /// How the program was started; set from the command line by App.DealArgs.
    /// </summary>
    public enum StartType
    {
        /// <summary>Started without arguments.</summary>
        Normal,
        /// <summary>-subprocess: owned by the host window whose handle follows.</summary>
        SubProcess,
        /// <summary>-pinnacle, -pinnacle_unicode.</summary>
        Pinnacle,
        /// <summary>-videostudio_unicode.</summary>
        Videostudio,
        /// <summary>-debug.</summary>
        DebugType,
        /// <summary>-super_mode: stickers are also kept in Documents\ARStickers.</summary>
        SuperMode
    }

    /// <summary>
    /// Encoding of the answer App.OnExit writes to standard output.
    /// </summary>
    public enum OutPutFormat
    {
        /// <summary>The console's own encoding.</summary>
        Default,
        /// <summary>UTF-16.</summary>
        Unicode
    }

    /// <summary>
    /// What a recording leaves in its folder.
    /// </summary>
    public enum ProjectSaveType
    {
        /// <summary>The video files only.</summary>
        Video,
        /// <summary>The video files plus the multi-camera project PinnacleProjectHelper writes.</summary>
        PinnacleProject
    }

    /// <summary>
    /// Key kinds shared by the settings page and the hot keys. The values are fixed by
    /// HotKeyItem.GetNumByKey: digits 1..10, numeric-pad operators 11..16, 0x20..0x2F keys from 64,
    /// the keys it names one by one from 100.
    /// </summary>
    public enum KeyType
    {
        /// <summary>A key with no kind.</summary>
        None = 0,
        /// <summary>0 (main row or numeric pad).</summary>
        N0 = 1,
        /// <summary>1.</summary>
        N1 = 2,
        /// <summary>2.</summary>
        N2 = 3,
        /// <summary>3.</summary>
        N3 = 4,
        /// <summary>4.</summary>
        N4 = 5,
        /// <summary>5.</summary>
        N5 = 6,
        /// <summary>6.</summary>
        N6 = 7,
        /// <summary>7.</summary>
        N7 = 8,
        /// <summary>8.</summary>
        N8 = 9,
        /// <summary>9.</summary>
        N9 = 10,
        /// <summary>*.</summary>
        Multi = 11,
        /// <summary>+.</summary>
        Plus = 12,
        /// <summary>-.</summary>
        NumMinus = 14,
        /// <summary>. (decimal point).</summary>
        Point = 15,
        /// <summary>/.</summary>
        Slash = 16,
        /// <summary>Page Up.</summary>
        PageUp = 65,
        /// <summary>Page Down.</summary>
        PageDown = 66,
        /// <summary>Backspace.</summary>
        Backspace = 100,
        /// <summary>Tab.</summary>
        Tab = 101,
        /// <summary>Clear.</summary>
        Clear = 102,
        /// <summary>Enter.</summary>
        Enter = 103,
        /// <summary>Either Shift.</summary>
        Shift = 104,
        /// <summary>Either Ctrl.</summary>
        Ctrl = 105,
        /// <summary>Either Alt.</summary>
        Alt = 106,
        /// <summary>Pause.</summary>
        Pause = 107,
        /// <summary>Caps Lock.</summary>
        CapsLock = 108,
        /// <summary>Esc.</summary>
        Esc = 109,
        /// <summary>;.</summary>
        Semicolon = 110,
        /// <summary>,.</summary>
        Comma = 111,
        /// <summary>~.</summary>
        Wave = 112,
        /// <summary>[.</summary>
        LeftBrackets = 113,
        /// <summary>\.</summary>
        AntiSlash = 114,
        /// <summary>].</summary>
        RightBrackets = 115,
        /// <summary>'.</summary>
        Quotation = 116
    }
}
