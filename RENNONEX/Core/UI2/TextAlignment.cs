namespace RENNONEX.Core.UI2
{
    /// <summary>
    /// Where a SpriteFontText stands at its position: starting there, or centred on it.
    /// </summary>
    public enum TextAlignment
    {
        taLeft,
        taCenter
    }
}
