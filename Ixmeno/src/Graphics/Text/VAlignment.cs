namespace Ixmeno.Graphics.Text
{
    /// <summary>
    /// Vertical alignment of text.
    /// </summary>
    public enum VAlignment
    {
        Top = 0,
        Center,
        Bottom,
    }
}
