namespace MCLiveCapture
{
    /// <summary>
    /// How the program was started; set from the command line by App.DealArgs.
    /// </summary>
    public enum StartType
    {
        Normal,
        SubProcess,
        Pinnacle,
        Videostudio,
        DebugType,
        SuperMode
    }

    /// <summary>
    /// Encoding of the answer App.OnExit writes to standard output.
    /// </summary>
    public enum OutPutFormat
    {
        Default,
        Unicode
    }

    /// <summary>
    /// What a recording leaves in its folder.
    /// </summary>
    public enum ProjectSaveType
    {
        Video,
        PinnacleProject
    }

    /// <summary>
    /// Key kinds shared by the settings page and the hot keys; the values (also the hot-key ids) are
    /// fixed by HotKeyItem.GetNumByKey.
    /// </summary>
    public enum KeyType
    {
        None = 0,
        N0 = 1,
        N1 = 2,
        N2 = 3,
        N3 = 4,
        N4 = 5,
        N5 = 6,
        N6 = 7,
        N7 = 8,
        N8 = 9,
        N9 = 10,
        Multi = 11,
        Plus = 12,
        NumMinus = 14,
        Point = 15,
        Slash = 16,
        PageUp = 65,
        PageDown = 66,
        Backspace = 100,
        Tab = 101,
        Clear = 102,
        Enter = 103,
        Shift = 104,
        Ctrl = 105,
        Alt = 106,
        Pause = 107,
        CapsLock = 108,
        Esc = 109,
        Semicolon = 110,
        Comma = 111,
        Wave = 112,
        LeftBrackets = 113,
        AntiSlash = 114,
        RightBrackets = 115,
        Quotation = 116
    }
}
