namespace Quarevel.Misc
{
    /// <summary>
    /// The edge or corner of a window under the mouse.
    /// </summary>
    public enum EBorderLocation
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
