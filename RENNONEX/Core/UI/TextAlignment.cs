namespace RENNONEX.Core.UI
{
    /// <summary>
    /// Which point of a text its position names: the left end, the middle or the right end.
    /// </summary>
    public enum TextAlignment
    {
        taLeft,
        taCenter,
        taRight
    }
}
