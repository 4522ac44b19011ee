namespace MCLiveCapture.Controls
{
    /// <summary>
    /// What dragging a CustomThumb does: move the element, or size it from one edge or corner.
    /// </summary>
    public enum DragDirection
    {
        Move,
        Left,
        Top,
        Right,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
