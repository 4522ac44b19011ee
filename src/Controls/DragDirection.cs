namespace MCLiveCapture.Controls
{
    /// <summary>
    /// What dragging a CustomThumb does to the element it handles: move it, or size it from one
    /// edge or corner (the opposite side stays put).
    /// </summary>
    public enum DragDirection
    {
        /// <summary>Moves the element.</summary>
        Move,
        /// <summary>Sizes from the left edge.</summary>
        Left,
        /// <summary>Sizes from the top edge.</summary>
        Top,
        /// <summary>Sizes from the right edge.</summary>
        Right,
        /// <summary>Sizes from the bottom edge.</summary>
        Bottom,
        /// <summary>Sizes from the top-left corner.</summary>
        TopLeft,
        /// <summary>Sizes from the top-right corner.</summary>
        TopRight,
        /// <summary>Sizes from the bottom-left corner.</summary>
        BottomLeft,
        /// <summary>Sizes from the bottom-right corner.</summary>
        BottomRight
    }
}
