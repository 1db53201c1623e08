namespace Ixmeno.Graphics.Text
{
    /// <summary>
    /// Horizontal alignment of text.
    /// </summary>
    public enum HAlignment
    {
        Left = 0,
        Center,
        Right,
    }
}
